/*
 * Runs the partial shelve apply console command. It checks the options, reads the shelve name,
 * makes sure the shelve belongs to the current repository, turns it into a changeset and hands the
 * work to PartialShelvesetApplyCmdImpl. The errors that come back are printed one by one, and the
 * exit code is 0 only when that list is empty. GetOptions and GetMergeResolutionOptions both use
 * the same two known options, merge encoding and merge comparison, so the accepted options and the
 * merge settings they feed must stay in step.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class PartialShelvesetApplyCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET_APPLY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_PARTIAL_SHELVESET_APPLY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_PARTIAL_SHELVESET_APPLY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string message;
            // Any option outside the list from GetOptions makes Check fail, and the command exits
            // with 1 before it touches any workspace.
            if (!CheckCommandOptions.Check(cla, GetOptions(), out message))
            {
                notifier.NotifyError(message);
                return 1;
            }

            string shelveName = cla.ReadArgument();

            // A missing shelve name prints the usage text as an error instead of failing later on
            // an empty spec.
            if (string.IsNullOrEmpty(shelveName))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            RepositoryInfo repInfo = GetCurrentRepository();

            ShelveSpec spec = Shelveset.GetShelveSpec(shelveName);
            // A spec without a repository is applied to the current one; only an explicit
            // repository that differs from the current one is rejected.
            if (spec.repSpec != null &&
                !spec.repSpec.Equals(repInfo.GetRepSpec()))
                throw new CmException("CANT_RESTORE_IN_DIFFERENT_REP");

            ChangesetInfo chSetInfo = Shelveset.GetChangesetInfoFromShelvesetId(
                repInfo,
                spec.shNumber);

            PartialShelvesetApplyCmdImpl cmd =
                 new PartialShelvesetApplyCmdImpl(
                     notifier);

            // No external merge tool launcher is passed, so conflict resolution receives null for
            // it.
            List<ErrorMessage> errors = cmd.Apply(
                wkInfo,
                chSetInfo,
                GetMergeResolutionOptions(cla),
                null,
                new UpdateProgress());

            PrintErrors(notifier, errors);

            return errors.Count == 0 ? 0 : 1;
        }

        MergeResolutionOptions GetMergeResolutionOptions(CommandLineArguments cla)
        {
            MergeResolutionOptions result;

            // The base options are fixed here; the encoding and comparison given on the command
            // line then overwrite the matching parts of them.
            result = new MergeResolutionOptions(
                "forced",
                MergeContributorType.MergeContributors,
                false,
                false);

            KnownCommandOptions.MergeEncoding.Read(result, cla);
            result.ComparisonMethod = KnownCommandOptions.MergeComparison.Read(cla);

            return result;
        }

        static void PrintErrors(
            ICmdNotifier notifier, List<ErrorMessage> errors)
        {
            // A null or empty list prints nothing.
            if (errors == null || errors.Count == 0)
                return;

            foreach (ErrorMessage error in errors)
                notifier.NotifyRawError(
                    error.Error,
                    ERROR_MSG_PREFIX,
                    error.Error);
        }

        static List<string> GetOptions()
        {
            List<string> options = new List<string>();

            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);

            return options;
        }
    }
}
