/*
 * Calculates the merge of a merge source into a workspace mount point. It passes the workspace's
 * changes under that mount to the operations handler and post-processes what comes back. Find is
 * the main entry point: for incoming merges it turns on secured trees and attaches cloaked rules
 * before the calculation, then runs restriction checks and completes the result with pending
 * incoming file conflicts. Every public entry point goes through CalculateMergeResult. That method
 * records pending merge links, filters already-merged changes, resolves or updates writable xlink
 * conflicts, and clears the StartingMerge flag. The MergeSource object is changed in place, so its
 * options, cloaked info, pending links and previously solved conflicts carry over into later calls
 * made with the same source.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Merge.IncomingChanges;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    public static class FindMerge
    {
        /// <summary>
        /// Stores the given solved conflicts on the merge source before calculating, so Find runs
        /// with them attached. It then merges them into the fresh result through
        /// SolvedConflicts.Update. Callers that resolve conflicts one at a time call this after
        /// each resolution that changes the result.
        /// </summary>
        public static MergeResult FindWithSolvedConflicts(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            bool bIsIncomingMerge,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            mergeSource.PreviousSolvedConflicts = solvedConflicts;

            MergeResult result = Find(wkInfo, mergeSource,
                mount, changedTree,
                storeMergeProgress, bIsIncomingMerge,
                opHandler, treeHandler, cloakedRulesLoader);

            SolvedConflicts.Update(result, solvedConflicts);

            mergeSource.PreviousSolvedConflicts = solvedConflicts;
            return result;
        }

        public static MergeResult Find(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            bool bIsIncomingMerge,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // A zero destination branch id selects the workspace-bound path. Only in that case is
            // the workspace checked for the standard command type, and CalculateMergeResult uses
            // the same test to record pending merge links and filter already-merged changes.
            if (mergeSource.dstBrId == 0L)
            {
                ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo,
                    WorkspaceCommandType.Standard);
            }

            // Incoming merges always set UseSecuredTrees on the source. Cloaked info is built only
            // when the source has none yet, so repeated calls with the same source reuse the first
            // set of rules.
            if (bIsIncomingMerge)
            {
                mergeSource.mergeOptions |= MergeOptions.UseSecuredTrees;

                if (mergeSource.CloakedInfo == null)
                {
                    mergeSource.CloakedInfo = GetCloakedInfo(
                        wkInfo, mount, treeHandler, cloakedRulesLoader);
                }
            }

            MergeResult mergeResult = CalculateMergeResult(
                wkInfo, mergeSource,
                mount, changedTree,
                storeMergeProgress,
                opHandler,
                treeHandler);

            // A non-incoming merge returns the raw calculation, without any of the restriction
            // checks or the completion step below.
            if (!bIsIncomingMerge)
                return mergeResult;

            // The restriction checks run in this order on the computed result, and only for
            // incoming merges, before the completion step.
            SubbranchRestriction.Check(
                mergeSource.srcCsetId,
                mergeSource.dstCsetId,
                mergeResult);

            TransformerRulesRestriction.Check(
                wkInfo,
                treeHandler,
                mergeResult);

            WritableXlinkConflictBackwardEditionRestriction.Check(
                mergeResult);

            ReadonlyXlinkRestriction.Check(
                mergeResult);

            // Complete returns a result object that is used from here on, so the reassignment is
            // required; keeping the old reference would lose what Complete produced.
            mergeResult = CompleteFindMergeWithPendingIncomingFileConflicts
                .Complete(
                    wkInfo,
                    mergeResult,
                    treeHandler);

            return mergeResult;
        }

        /// <summary>
        /// Skips the workspace command check, cloaked rules and restriction checks that Find
        /// performs. It only calculates and reports whether TotalConflictCount is above zero.
        /// UseSecuredTrees stays set on the caller's merge source afterwards.
        /// </summary>
        public static bool HasIncomingMergeFileConflictsInServer(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            mergeSource.mergeOptions |= MergeOptions.UseSecuredTrees;

            MergeResult mergeResult = CalculateMergeResult(
                wkInfo, mergeSource,
                mount, changedTree,
                storeMergeProgress,
                opHandler,
                treeHandler);

            return TotalConflictCount.Get(mergeResult) > 0;
        }

        /// <summary>
        /// Exposes the bare calculation: no workspace command check, no secured-tree flag, no
        /// cloaked info and no restriction checks are applied here.
        /// </summary>
        internal static MergeResult FindForXlinkConflicResolution(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            return CalculateMergeResult(
                wkInfo, mergeSource,
                mount, changedTree,
                storeMergeProgress,
                opHandler, treeHandler);
        }

        /// <summary>
        /// Core calculation shared by every entry point. The order is: record pending links
        /// (workspace target only), collect the workspace changes, ask the operations handler for
        /// the merge, then post-process. Post-processing is skipped when the result has no
        /// conflicts.
        /// </summary>
        static MergeResult CalculateMergeResult(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            if (mergeSource.dstBrId == 0L)
            {
                // The pending link describes this merge by its ancestor changeset, source
                // changeset and merge type. It is checked against other operations already in
                // progress on the mount before anything is calculated.
                PendingMergeLink pendingLink =
                    new PendingMergeLink(
                        mergeSource.ancestorCsetId,
                        mergeSource.srcCsetId,
                        MergeTypeTranslator.GetMergeType(
                            mergeSource));

                storeMergeProgress.CheckOtherOperationInProgress(
                    mount, pendingLink);

                // The completed merges recorded for this mount are attached to the source, so the
                // handler's calculation can see them.
                mergeSource.pendingMergeLinks = new SerializedPendingMergeLinks(
                    storeMergeProgress.GetCompletedMerges(mount));
            }

            ChangedNode wkChanges = ForMountPoint.GetWkChanges(
                wkInfo, mount, changedTree, treeHandler);

            MergeResult result = opHandler.OpFindMergeFromToWorkspace(
                wkInfo, mergeSource, wkChanges);

            // With no conflicts there is nothing to restore, filter or expand, so the method
            // returns early. It still clears StartingMerge first, like the normal exit path does.
            if (MergeConflictsAre.Empty(result))
            {
                // Clears only the StartingMerge bit and keeps every other option. Both exit paths
                // do this, so the flag is set only for the first calculation made with a given
                // source.
                mergeSource.mergeOptions &= unchecked((MergeOptions)
                    (~(int)MergeOptions.StartingMerge));
                return result;
            }

            // The destination changeset is restored on the result only when the source carries
            // workspace changes of its own.
            if (mergeSource.wkChanges != null)
            {
                WritableXlinkPendingChanges.RestoreDestinationCsetOnMergeResult(
                    wkInfo,
                    mount.Id,
                    result,
                    treeHandler);
            }

            // Already-merged filtering applies only to merges whose destination is the workspace,
            // which is marked by a zero destination branch id.
            if (mergeSource.dstBrId == 0L)
                FilterAlreadyMerged(wkInfo, storeMergeProgress, mergeSource,
                    result, mount);

            ExplodeWritableXlinks(wkInfo, mergeSource,
                result, mount,
                changedTree,
                storeMergeProgress,
                opHandler,
                treeHandler);

            mergeSource.mergeOptions &= unchecked((MergeOptions)
                (~(int)MergeOptions.StartingMerge));

            return result;
        }

        /// <summary>
        /// Walks the writable xlink conflicts of a result. Unresolved conflicts get a resolution
        /// attempt against the parent mount. Resolved conflicts are updated against a mount point
        /// built for the xlink itself. A null or empty list does nothing.
        /// </summary>
        static void ExplodeWritableXlinks(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MergeResult merges,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            if (merges.ResultConflicts.WritableXlinkConflicts == null ||
                merges.ResultConflicts.WritableXlinkConflicts.Count == 0)
                return;

            foreach (ClientWritableXlinkConflict xlinkConflict
                    in merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!xlinkConflict.IsResolved())
                {
                    WritableXlinkConflictResolver
                        .TryToResolveConflict(
                            wkInfo,
                            mergeSource,
                            mount,
                            xlinkConflict,
                            changedTree,
                            storeMergeProgress,
                            opHandler,
                            treeHandler);

                    // An unresolved conflict is handled only by the resolution attempt; the update
                    // below is reserved for conflicts that are already resolved.
                    continue;
                }

                MountPoint xlinkMountPoint = XlinkMountPointBuilder
                    .BuildXlinkMountPoint(
                        xlinkConflict,
                        mount);

                WritableXlinkConflictResolver
                    .UpdateResolvedConflict(
                        wkInfo,
                        xlinkConflict,
                        xlinkMountPoint,
                        changedTree,
                        storeMergeProgress,
                        opHandler,
                        treeHandler);
            }
        }

        static void FilterAlreadyMerged(
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            MergeSource source,
            MergeResult merges,
            MountPoint mount)
        {
            // A missing progress store means no completed merges are known, so the result is left
            // unfiltered.
            if (storeMergeProgress == null)
                return;

            AlreadyMergedFilter.ApplyFilter(
                wkInfo,
                storeMergeProgress,
                source,
                merges,
                mount);
        }

        /// <summary>
        /// Returns null when there is no loader or when no rules are found. Otherwise it merges the
        /// workspace, client and repository-global rules, in that order, into one list.
        /// </summary>
        static MergeCloakedInfo GetCloakedInfo(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            IWorkspaceTreeHandler treeHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            if (cloakedRulesLoader == null)
                return null;

            List<string> cloakedRules = new List<string>();

            cloakedRules.AddRange(cloakedRulesLoader.GetWorkspaceRules());
            cloakedRules.AddRange(cloakedRulesLoader.GetClientRules());
            cloakedRules.AddRange(
                cloakedRulesLoader.GetGlobalRules(mount.RepSpec));

            // If none of the three sources gives a rule, null is returned and the merge source
            // carries no cloaked info.
            if (cloakedRules == null || cloakedRules.Count == 0)
                return null;

            MergeCloakedInfo cloakedInfo = new MergeCloakedInfo();

            cloakedInfo.CloakedRules = cloakedRules;
            cloakedInfo.Options = CloakedOptions.WkCloakedRulesFromClient;

            // On case-insensitive file systems the rules also match regardless of case, for
            // example a rule for "Bin" also matches "bin".
            if (PathHelper.IsCaseInsensitiveFs())
                cloakedInfo.Options |= CloakedOptions.CaseInsensitiveMatching;

            // The root mount always uses "/". Any other mount's path is looked up through the tree
            // handler from the mount id.
            if (mount.Id.IsRoot)
            {
                cloakedInfo.MountPath = "/";
                return cloakedInfo;
            }

            cloakedInfo.MountPath = treeHandler
                .GetMountPointFromId(wkInfo, mount.Id, true)
                .MountPath;

            return cloakedInfo;
        }
    }
}
