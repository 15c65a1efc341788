/*
 * Creates one branch from a branch spec argument, optionally starting it at a changeset given by
 * number or by the label that points to it. Execute validates the options, reads the spec, rejects
 * both starting options together, and resolves the repository from the spec. It then picks the
 * changeset and hands everything to BranchCmdImpl.CreateBranch. Usage problems print the usage
 * text and return 1, while a malformed branch spec, an unknown repository or a missing label throw
 * instead.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                       "CMD_DESCRIPTION_BRANCH_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // The command is its own notifier, so every error and usage message goes out through
            // its ICmdNotifier side.
            Codice.Client.Commands.ICmdNotifier writer = this;

            // Only these two options pass the check below; anything else prints the checker's
            // message followed by the usage text.
            string[] allowedArguments = new string[]
            {
                "--changeset",
                "--label"
            };

            string error;
            if (!CheckCommandOptions.Check(
                cla, allowedArguments, out error))
            {
                writer.NotifyError(error);
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            // The first positional argument is the branch spec; null means none was given.
            string brSpecString = cla.ReadArgument();
            if (brSpecString == null)
            {
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator generator = new SpecGenerator();
            string changesetOption = cla["--changeset"];
            string labelOption = cla["--label"];

            // Both options choose the starting changeset, so giving both is a usage error rather
            // than letting one win.
            if (changesetOption != null &&
                labelOption != null)
            {
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            // Stays -1 when neither option is given and is passed to CreateBranch unchanged.
            long changeset = -1;
            if (changesetOption != null)
            {
                ChangesetSpec csSpec = generator.GenChangesetSpec(false, changesetOption);
                if (csSpec == null)
                {
                    writer.NotifyError(GetUsage(cla));
                    return 1;
                }

                changeset = csSpec.csNumber;
            }

            BranchSpec brSpec = generator.GenBranchSpec(false, brSpecString);
            // A spec that cannot be parsed throws instead of printing usage, unlike the option
            // errors above.
            if (brSpec == null)
                throw new CmClientException("INCORREC_BRSPEC", brSpecString);

            SpecResolver specResolver = new SpecResolver(GetCurrentRepository());
            RepositoryInfo repInfo = specResolver.GetRepInfo(brSpec.repSpec);
            if (repInfo == null)
            {
                throw new CmException(
                    "NO_REP_FOR_CLIENT_SPEC",
                    brSpecString, "br:/main/task001@rep:default@localhost:8084");
            }

            // The label is looked up only after the repository is resolved, because the marker
            // handler is chosen by that repository's server and queried by its id.
            if (labelOption != null)
            {
                MarkerSpec markerSpec = generator.GenMarkerSpec(false, labelOption);
                if (markerSpec == null)
                {
                    writer.NotifyError(GetUsage(cla));
                    return 1;
                }

                MarkerInfo markerInfo = CmConnection.Get().GetMarkerHandler(
                    repInfo.Server).GetMarkerInfoByName(
                    repInfo.Id, markerSpec.markerName);

                if (markerInfo == null)
                    throw new CmException("LB_NOT_FOUND", labelOption);

                // Replaces the -1 default; the two options are exclusive, so this never overwrites
                // a --changeset value.
                changeset = markerInfo.Changeset;
            }

            // Runs after every expected argument has been read, so any leftover positional word
            // fails with usage before the branch is created.
            if (TryDetectCommandMisspells(cla))
            {
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            BranchCmdImpl cmd = new BranchCmdImpl(writer);
            cmd.CreateBranch(repInfo, brSpec.brName, changeset, GetComment(cla));

            return 0;
        }

        /// <summary>
        /// True when an unread positional argument is still waiting.
        /// </summary>
        static bool TryDetectCommandMisspells(CommandLineArguments cla)
        {
            return cla.PeekArgument() != null;
        }
    }
}
