/*
 * Deletes every branch named on the command line, in the order given. No options are accepted. The
 * workspace, spec generator, resolver and BranchCmdImpl are built once and shared by each
 * deletion. Each spec's repository is resolved before DeleteBranch gets the raw spec string. The
 * command succeeds when at least one branch argument was read and otherwise prints usage.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                       "CMD_DESCRIPTION_BRANCH_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier writer = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                writer.NotifyError(error);
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            // The workspace is resolved once from the path and reused for every branch in the
            // loop.
            string wkPath = GetWorkspacePath(cla);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(wkPath, false);

            SpecGenerator generator = new SpecGenerator();
            SpecResolver specResolver = new SpecResolver(GetCurrentRepository());
            BranchCmdImpl cmd = new BranchCmdImpl(writer);

            string brSpecString;
            // Consumes all remaining positional arguments; a bad spec throws partway through, and
            // this method does not undo deletions already made.
            while ((brSpecString = cla.ReadArgument()) != null)
            {
                BranchSpec brSpec = generator.GenBranchSpec(false, brSpecString);
                if (brSpec == null)
                    throw new CmClientException("INCORREC_BRSPEC", brSpecString);

                RepositoryInfo repInfo = specResolver.GetRepInfo(brSpec.repSpec);

                // Passes the spec text as typed rather than the parsed BranchSpec.
                cmd.DeleteBranch(
                    wkInfo,
                    repInfo,
                    brSpecString);
            }

            // Only the word "delete" read means no branch was named, which is a usage error.
            if (cla.ArgumentReadCount() > 1)
                return 0;

            writer.NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
