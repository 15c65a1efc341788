/*
 * Performs an update merge: it applies a computed merge result to a workspace and to every
 * writable xlink in it, then records the newly loaded changeset. PerformUpdateMerge first checks
 * that the command is allowed and that the file system locks permit it. It then takes the
 * workspace lock and hands the root mount to ProcessUpdateMerge, which recurses through writable
 * xlinks. Each recursion level adds its changeset and mount to a shared list. After all levels
 * finish, that list drives one reload of directory revisions. The tree is saved and the workspace
 * unlocked in a finally block.
 */
using System.Collections.Generic;
using System.Collections;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.Client.BaseCommands.Merge.FsLock;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.WkTree;
using Codice.CM.WorkspaceServer.DataStore;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;



namespace Codice.Client.BaseCommands.Merge
{
    public static class UpdateMerger
    {
        public static void PerformUpdateMerge(
            WorkspaceInfo wkInfo,
            ApplyMerge.INotifyMessage notifyMergeMessage,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler,
            MergeSource mergeSource,
            MergeResult merges)
        {
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                wkInfo, WorkspaceCommandType.Standard);

            // The root mount comes from the merge source's repository. Every xlink mount is
            // derived from it during recursion.
            MountPointWithPath initialMount = MountPointWithPath.BuildWorkspaceRootMountPoint(
                mergeSource.repInfo.GetRepSpec());

            // File system locks are checked before the workspace lock, so a failure leaves the
            // workspace untouched.
            // As FastUpdateCmdImpl does it, the lock detection resolves file conflicts as
            // KeepDestination.
            DetectFileSystemLocks.Check(wkInfo, initialMount,
                merges, null,
                new MergeResolutionOptions(
                    null, Codice.Client.Commands.MergeContributorType.KeepDestination, false, false),
                CmConnection.Get().GetWorkspaceTreeHandler());

            // Filled by the recursion with one changeset and mount pair per visited mount, in the
            // order they are visited.
            UpdatedChangesetList updatedChangesets = new UpdatedChangesetList();

            TransactionManager.Get().LockWorkspace(wkInfo, LockingOperationType.Merge);
            try
            {
                ProcessUpdateMerge(
                    wkInfo,
                    notifyMergeMessage,
                    mergeSource,
                    merges,
                    initialMount,
                    opHandler,
                    treeHandler,
                    updatedChangesets);

                // Directory trees are loaded for all collected pairs at once, only after every
                // mount's operations have been applied.
                List<TreeNode> newRevisions = LoadDirectoryTrees.Load(
                    updatedChangesets.MountPoints,
                    updatedChangesets.Changesets);

                WorkspaceTreeHandler.Get().OverrideLoadedDirectoryRevisions(
                    wkInfo, updatedChangesets.MountPoints, newRevisions, true);

                // Only the root source changeset is recorded as the workspace's loaded changeset.
                // Xlink changesets go through the directory revision override above.
                WorkspaceTreeHandler.Get().UpdateLoadedChangeset(
                    wkInfo, mergeSource.srcCsetId);
            }
            finally
            {
                // The tree is saved even when the merge throws, and it is saved before the lock is
                // released.
                treeHandler.SaveTree(wkInfo);

                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        static void ProcessUpdateMerge(
            WorkspaceInfo wkInfo, 
            ApplyMerge.INotifyMessage notifyMergeMessage, 
            MergeSource mergeSource, 
            MergeResult mergeResult, 
            MountPointWithPath mount, 
            IOperationsHandler opHandler, 
            IWorkspaceTreeHandler treeHandler,
            UpdatedChangesetList updatedChangesets)
        {
            // The pair is added before the null-conflicts check, so a mount without conflict data
            // is still reloaded. For example, a root with two writable xlinks produces three
            // pairs.
            updatedChangesets.Add(mergeSource.srcCsetId, mount.Mount);

            if (mergeResult.ResultConflicts == null)
                return;

            WorkspaceNodeFinder wkNodeFinder = BuildWorkspaceNodeFinder(
                wkInfo, mount, treeHandler);

            try
            {
                UpdateMergeOperationsApplier opApplier = new UpdateMergeOperationsApplier(
                    wkInfo, wkNodeFinder, treeHandler,
                    opHandler, notifyMergeMessage, mount);

                // The mount's own operations are applied before any of its xlinks are updated or
                // recursed into.
                opApplier.ProcessOperationsForUpdateMerge(mergeResult);

                IList updatedWritableXlinks = mergeResult.ResultConflicts.WritableXlinkConflicts;
                // With no writable xlink conflicts there is nothing more to do for this mount
                // after its own operations.
                if (updatedWritableXlinks == null || updatedWritableXlinks.Count == 0)
                    return;

                MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                    mount, wkNodeFinder);

                BranchInfo brInfo = treeHandler.TryGetWorkingBranch(wkInfo, mount);

                foreach (ClientWritableXlinkConflict wConflict in updatedWritableXlinks)
                {
                    MountPointWithPath xlinkMount = XlinkMountPointBuilder.
                        BuildXlinkMountPointWithClientPath(
                        wConflict, mount.Mount, pathResolver);

                    // The xlink node is rewritten at the parent level before recursing, so the
                    // nested merge runs against the updated xlink.
                    opApplier.UpdateXlink(mount, xlinkMount, wConflict, brInfo);

                    // Recursion uses the xlink's own source, result and mount, so nested xlinks
                    // are handled at any depth.
                    ProcessUpdateMerge(
                        wkInfo,
                        notifyMergeMessage,
                        wConflict.XlinkMergeSource,
                        wConflict.XlinkMergeResult,
                        xlinkMount,
                        opHandler,
                        treeHandler,
                        updatedChangesets);
                }
            }
            finally
            {
                // Invalidation runs when this level finishes, after all nested calls, and also
                // when any of them throws.
                wkNodeFinder.Invalidate();
            }
        }

        static WorkspaceNodeFinder BuildWorkspaceNodeFinder(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler treeHandler)
        {
            return MergePathResolverBuilder.BuildWorkspaceNodeFinder(wkInfo, mount, treeHandler);
        }

        /// <summary>
        /// Two parallel lists: entry i of Changesets belongs to entry i of MountPoints. Add keeps
        /// them aligned and does not filter duplicates.
        /// </summary>
        class UpdatedChangesetList
        {
            internal List<MountPoint> MountPoints { get { return mMountPoints; } }
            internal List<long> Changesets { get { return mChangesets; } }

            internal void Add(long cset, MountPoint mountPoint)
            {
                mChangesets.Add(cset);
                mMountPoints.Add(mountPoint);
            }

            List<MountPoint> mMountPoints = new List<MountPoint>();
            List<long> mChangesets = new List<long>();
        }
    }
}
