/*
 * Handles the merge that the update command requests while updating. When incoming changes are
 * enabled in the client config, the work goes to IncomingChangesCmd. Otherwise it throws
 * UpdateMergeNeededException if merging isn't allowed, or asks on the console and, on a yes, finds
 * the merge with FindMerge and resolves and applies it through MergeCmd. ProcessUpdateMerge
 * applies an already computed result directly, with no question asked.
 */
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    internal class UpdateCmdMergeController : IRunMergeDuringUpdate
    {
        internal UpdateCmdMergeController(
            ICmdNotifier notifier,
            Codice.Client.Common.IConsolePrinter printer,
            Codice.Client.Common.IConsoleReader reader,
            bool bIsMergeAllowed)
        {
            mNotifier = notifier;
            mPrinter = printer;
            mReader = reader;
            mbIsMergeAllowed = bIsMergeAllowed;
        }

        void IRunMergeDuringUpdate.ProcessMerge(WorkspaceInfo wkInfo, MergeSource mergeSource, MountPointWithPath mount)
        {
            // This branch runs whether or not merging is allowed; the flag is passed on to
            // IncomingChangesCmd.
            if (ClientConfig.Get().GetClientConfigData().IsIncomingChangesEnabled())
            {
                IncomingChangesCmd.RunFromMergeSource(
                    wkInfo, mount, mergeSource, mNotifier, mReader,
                    IncomingChangesCmd.BuildDefaultResolutionOptions(), mbIsMergeAllowed);
                return;
            }

            // Merging is refused before any prompt, so the user is never asked when the merge
            // can't run.
            if (!mbIsMergeAllowed)
                throw UpdateMergeNeededException.Build(mergeSource.srcCsetId);

            UserAnswer.Answer userAnswer;

            userAnswer = AskAboutPerformingMerge();
            // Any answer other than Yes ends the call without merging and without an error.
            if (userAnswer != UserAnswer.Answer.Yes)
                return;

            // OR-ed in, so flags already set on the merge source are kept.
            mergeSource.mergeOptions |= MergeOptions.StartingMerge;

            StoreMergeProgress mergeProgress = BuildMerge.ProgressForMerge(wkInfo);

            // The same changes tree is passed to FindMerge and to the resolution step, so both
            // work from one snapshot of local changes.
            TreeChangedNode changedTree =
                CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo);

            MergeResult mergeResult = FindMerge.Find(
                wkInfo, mergeSource, mount.Mount, changedTree, mergeProgress,
                false, CmConnection.Get().GetOperationsHandler(), CmConnection.Get().GetWorkspaceTreeHandler(),
                null);

            MergeResolutionOptions ResolutionOptions = new MergeResolutionOptions(
                null, MergeContributorType.None, "None", string.Empty, string.Empty);

            MergeCmd mergeCmd = new MergeCmd();

            mergeCmd.ResolveConflictsAndProcessMerges(
                wkInfo, BuildMerge.ApplyMergeForMerge(wkInfo, mNotifier), mergeSource,
                mergeResult, mount, changedTree, mergeProgress,
                ResolutionOptions);
        }

        public void ProcessUpdateMerge(
            WorkspaceInfo wkInfo, MergeSource mergeSource, MergeResult mergeResult)
        {
            // Unlike ProcessMerge, this path has no config check, prompt or conflict resolution.
            // The caller must pass a result that can be applied as it is.
            BuildMerge.ApplyMergeForMerge(wkInfo, mNotifier).PerformUpdateMerge(
                mergeSource, mergeResult);
        }

        UserAnswer.Answer AskAboutPerformingMerge()
        {
            UserAnswer userAnswer = new UserAnswer(mPrinter, mReader);

            // The prompt and the answer go through the injected printer and reader given to the
            // constructor.
            return userAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateAskForMerge));
        }

        Codice.Client.Commands.ICmdNotifier mNotifier;
        Codice.Client.Common.IConsolePrinter mPrinter;
        Codice.Client.Common.IConsoleReader mReader;
        bool mbIsMergeAllowed;
    }
}
