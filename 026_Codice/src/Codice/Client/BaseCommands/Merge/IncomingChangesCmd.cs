/*
 * Runs the console incoming-changes command for a workspace mount. RunFromCsets builds a merge
 * source from two changesets and hands it to RunFromMergeSource. That method applies the
 * workspace's local changes in memory, finds the incoming merge, resolves directory conflicts
 * through console prompts, re-applies the local changes the merge touches, and then processes the
 * incoming changes. Progress messages are forwarded to the command notifier. FindMerge wraps the
 * general calculation with the checks that decide whether there is anything to process.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Config;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.BaseCommands.Merge.IncomingChanges;

namespace Codice.Client.BaseCommands.Merge
{
    public static class IncomingChangesCmd
    {
        public static void RunFromCsets(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            long srcCset,
            long dstCset,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            MergeResolutionOptions mergeOptions)
        {
            MergeSource mergeSource = BuildMergeSourceFromCsets(
                mount.Mount,
                srcCset, dstCset);

            RunFromMergeSource(
                wkInfo,
                mount,
                mergeSource,
                cmdNotifier,
                cmdReader,
                mergeOptions,
                true);
        }

        /// <summary>
        /// Passing false for bAllowInteractiveConflicts makes FindMerge throw as soon as any
        /// conflict would need user input.
        /// </summary>
        internal static void RunFromMergeSource(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            MergeResolutionOptions mergeOptions,
            bool bAllowInteractiveConflicts)
        {
            StoreMergeProgress storeMergeProgress =
                BuildMerge.ProgressForIncomingChanges(wkInfo);

            ICloakedRulesLoader cloakedRulesLoader = new CloakedRulesLoader(
                GlobalConfig.Instance,
                wkInfo.ClientPath,
                true);

            CheckCloakedChanges.Check(wkInfo);

            MovedMatchingOptions opts =
                BuildMovedMatchingOptions.ForIncomingChanges();

            // The in-memory application produces both the changed tree used to find the merge and
            // the list of applied changes used later to choose which local changes to re-apply.
            ApplyWorkspaceLocalChanges.ResultForFindMerge applyResult =
                ApplyWorkspaceLocalChanges.ApplyInMemoryForFindMerge(
                    wkInfo, opts);

            MergeResult mergeResult = FindMerge(
                wkInfo,
                mount,
                mergeSource,
                applyResult.ChangedTree,
                storeMergeProgress,
                cloakedRulesLoader,
                bAllowInteractiveConflicts);

            // A null result means the status reported nothing usable to merge, so nothing is
            // applied.
            if (mergeResult == null)
                return;

            // Collects the directory conflicts resolved below; the same array is then passed to
            // the processing step.
            MergeConflictArray solvedConflicts = new MergeConflictArray();

            mergeResult = SolvedDirectoryConflicts(
                wkInfo,
                mount,
                mergeSource,
                mergeResult,
                solvedConflicts,
                applyResult.ChangedTree,
                storeMergeProgress,
                cloakedRulesLoader,
                cmdNotifier,
                cmdReader);

            // Only the local changes that the merge result involves are re-applied before
            // processing.
            List<ChangeInfo> localChanges = CalculateLocalChangesInvolvedInMerge.Calculate(
                applyResult.AppliedChanges, mergeResult);

            ApplyWorkspaceLocalChanges.ApplyForProcessMerge(wkInfo, localChanges, opts);

            ApplyMerge applyMerge = BuildMerge
                .ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
                    wkInfo,
                    storeMergeProgress,
                    new ProgressNotifier(cmdNotifier));

            applyMerge.ProcessIncomingChanges(
                mergeSource,
                null,
                mergeResult,
                mount,
                new MergeSolvedFileConflicts(),
                null,
                solvedConflicts,
                mergeOptions);
        }

        /// <summary>
        /// Always calculates as an incoming merge, so the restriction checks and the
        /// pending-file-conflict completion are included. Connection handlers come from
        /// CmConnection.
        /// </summary>
        public static MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            bool bAllowInteractiveConflicts)
        {
            MergeResult mergeResult = Codice.Client.BaseCommands.Merge.FindMerge.Find(
                wkInfo,
                mergeSource,
                mount.Mount,
                changedTree,
                mergeProgress,
                true,
                CmConnection.Get().GetOperationsHandler(),
                CmConnection.Get().GetWorkspaceTreeHandler(),
                cloakedRulesLoader);

            // This check runs before the null check. HasInteractiveConflicts returns false for a
            // null result, so a null result reaches the next exception instead.
            if (!bAllowInteractiveConflicts &&
                HasInteractiveConflicts(mergeResult))
                throw new CmClientException("INCOMING_CHANGES_DONT_MERGE");

            if (mergeResult == null)
                throw new CmClientException("INCOMING_CHANGES_CANNOT_CALCULATE_MERGE");

            // Statuses that IsValidMergeResultStatus rejects turn into null, which callers treat
            // as nothing to do.
            if (!IsValidMergeResultStatus.Check(mergeResult))
            {
                return null;
            }

            return mergeResult;
        }

        /// <summary>
        /// The default options use merge contributors for resolution, and both flags are false.
        /// </summary>
        internal static MergeResolutionOptions BuildDefaultResolutionOptions()
        {
            return new MergeResolutionOptions(
                null, MergeContributorType.MergeContributors, false, false);
        }

        public static MergeSource BuildMergeSourceFromCsets(
            MountPoint mount, long srcCset, long dstCset)
        {
            // StartingMerge is set here and is cleared by the first merge calculation made with
            // this source.
            return new MergeSource()
            {
                mergeOptions = MergeOptions.Recursive |
                    MergeOptions.Merge |
                    MergeOptions.StartingMerge,
                repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(
                    mount.RepSpec),
                srcCsetId = srcCset,
                dstCsetId = dstCset
            };
        }

        public static MergeResult SolvedDirectoryConflicts(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader)
        {
            // The configurator is built from an empty string, and no result filter is passed, so
            // recalculated results are not filtered.
            InteractiveDirConflictsResolver dirConflictsResolver =
                new InteractiveDirConflictsResolver(
                    wkInfo,
                    cmdNotifier,
                    cmdReader,
                    mergeProgress,
                    new AutomaticConflictConfigurator(string.Empty),
                    null);

            return dirConflictsResolver.ResolveConflicts(
                mergeSource,
                mergeResult,
                mount,
                solvedConflicts,
                changedTree,
                cloakedRulesLoader);
        }

        /// <summary>
        /// Reports whether a result holds conflicts that need user input. That covers directory
        /// conflicts other than xlink ones, read-only xlink conflicts, file conflicts, and any of
        /// these nested in a writable xlink's own merge result. For example, a result whose only
        /// conflict is a writable xlink whose nested result has one file conflict returns true.
        /// </summary>
        static bool HasInteractiveConflicts(MergeResult result)
        {
            if (result == null || result.ResultConflicts == null)
                return false;

            MergeTreeResult result_conflicts = result.ResultConflicts;

            if (result_conflicts.GetAllDirectoryConflictsWithoutXlinkConflicts().Count > 0)
                return true;

            if (result_conflicts.ReadonlyXlinkConflicts.Count > 0)
                return true;

            if (result_conflicts.FileConflicts.Count > 0)
                return true;

            foreach (ClientWritableXlinkConflict xlink in result_conflicts.WritableXlinkConflicts)
            {
                if (HasInteractiveConflicts(xlink.XlinkMergeResult))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Forwards progress text to the command notifier as plain messages; progress ticks and
        /// totals are ignored.
        /// </summary>
        class ProgressNotifier : IProgressNotifier
        {
            internal ProgressNotifier(ICmdNotifier notifier)
            {
                mCmdNotifier = notifier;
            }

            void IProgressNotifier.NotifyProgress()
            {
            }

            void IProgressNotifier.SetProgressElement(ProgressEventArgs e)
            {
                // A missing notifier or missing event arguments drops the message without error.
                if (mCmdNotifier == null || e == null)
                    return;

                mCmdNotifier.NotifyMessage(e.ProgressText);
            }

            void IProgressNotifier.SetProgressTotalWork(int totalElements)
            {
                // Intentionally blank
            }

            readonly ICmdNotifier mCmdNotifier;
        }
    }
}
