/*
 * Applies the changes one mount at a time, starting at the workspace root and recursing
 * depth-first into each exploded read-only xlink change. Each visit appends its mount and source
 * changeset id to two shared lists, and those lists later drive the directory-tree load. The tree
 * is saved in a finally block, so it is saved even when applying throws. Progress is counted in
 * differences per mount, and every message from the operations applier becomes the progress
 * description.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Applies the changes a fast update calculated, mount by mount (the workspace root, then
    /// every expanded read-only xlink), handing each mount's operations to the update merge
    /// applier; then loads the target directory trees and records the loaded changeset.
    /// </summary>
    internal class FastUpdateChangesApplier : ApplyMerge.INotifyMessage
    {
        internal FastUpdateChangesApplier(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            IOperationsHandler opHandler,
            ITransactionManager trManager,
            FastUpdateCmdImpl.ITreeProvider treeProvider,
            FastUpdateCmdImpl.IConnectionProvider connProvider,
            FastUpdateCmdImpl.IWorkingBranchProvider workingBranchProvider,
            FastUpdateProgress progress,
            FastUpdateApplierProgress applierProgress,
            FastUpdateStats stats,
            bool bCheckDiskChanges)
        {
            mWkInfo = wkInfo;
            mWkTreeHandler = wkTreeHandler;
            mOpHandler = opHandler;
            // The applier progress may be null; every use checks it first.
            mApplierProgress = applierProgress;
        }

        /// <summary>
        /// The mounts are built from the target repository, so a repository switch loads the
        /// target trees like any other update.
        /// </summary>
        internal FastUpdateApplierResult ApplyChanges(
            MergeSource source, MergeResult result, bool bRepositoryChanged)
        {
            // ApplyMountChanges fills both lists in visiting order, so mounts[i] pairs with
            // csets[i]: the root comes first, then each xlink depth-first.
            List<MountPoint> mounts = new List<MountPoint>();
            List<long> csets = new List<long>();

            try
            {
                FastUpdateApplierResult applierResult = ApplyMountChanges(
                    MountPointWithPath.BuildWorkspaceRootMountPoint(source.repInfo),
                    source, result, mounts, csets);

                List<TreeNode> newRevisions = LoadDirectoryTrees.Load(mounts, csets);
                mWkTreeHandler.OverrideLoadedDirectoryRevisions(mWkInfo, mounts, newRevisions, true);
                // This runs only after the trees have loaded, so if an earlier step throws, the
                // loaded changeset is not updated.
                mWkTreeHandler.UpdateLoadedChangeset(mWkInfo, source.srcCsetId);

                return applierResult;
            }
            finally
            {
                // The tree is saved on success and on failure alike, so any changes applied before
                // an exception are kept.
                mWkTreeHandler.SaveTree(mWkInfo);
            }
        }

        FastUpdateApplierResult ApplyMountChanges(
            MountPointWithPath mount,
            MergeSource source,
            MergeResult result,
            List<MountPoint> mounts,
            List<long> csets)
        {
            // The mount is recorded before the null-result check, so a mount with nothing to apply
            // still gets its target tree loaded.
            mounts.Add(mount.Mount);
            csets.Add(source.srcCsetId);

            FastUpdateApplierResult applierResult = new FastUpdateApplierResult();

            if (result == null || result.ResultConflicts == null)
                return applierResult;

            // The difference count sets the progress total. For example, 12 differences add 12 to
            // the total here and 12 to the completed count after the applier returns, so each
            // mount's progress moves in a single step.
            applierResult.Differences = GetDifferences(result.ResultConflicts);
            if (mApplierProgress != null)
                mApplierProgress.IncrementTotal(applierResult.Differences.Count);

            WorkspaceNodeFinder wkNodeFinder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                mWkInfo, mount, mWkTreeHandler);

            try
            {
                // This object is passed as the notifier, which routes the applier's messages into
                // SetDescription.
                new UpdateMergeOperationsApplier(
                    mWkInfo, wkNodeFinder, mWkTreeHandler, mOpHandler, this, mount).
                    ProcessOperationsForUpdateMerge(result);

                if (mApplierProgress != null)
                    mApplierProgress.AddToCompleted(applierResult.Differences.Count);

                MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                    mount, wkNodeFinder);

                // Only ExplodedReadonlyXlinkChange entries are followed; any other entry is
                // skipped.
                foreach (object conflict in result.ResultConflicts.ReadonlyXlinkConflicts)
                {
                    ExplodedReadonlyXlinkChange xlinkChange = conflict as ExplodedReadonlyXlinkChange;
                    if (xlinkChange == null)
                        continue;

                    MountPointWithPath xlinkMount = XlinkMountPointBuilder.
                        BuildXlinkMountPointWithClientPath(xlinkChange, mount.Mount, pathResolver);

                    // The recursion appends to the same mounts and csets lists, so each xlink
                    // comes after its parent.
                    applierResult.Children.Add(ApplyMountChanges(
                        xlinkMount, xlinkChange.XlinkMergeSource, xlinkChange.XlinkMergeResult,
                        mounts, csets));
                }

                return applierResult;
            }
            finally
            {
                // The node finder is invalidated whether the operations succeed or throw.
                wkNodeFinder.Invalidate();
            }
        }

        /// <summary>
        /// Differences are listed as adds, deletes and moves, then the source side of each file
        /// modified on the source.
        /// </summary>
        static List<Difference> GetDifferences(MergeTreeResult conflicts)
        {
            List<Difference> result = new List<Difference>();
            result.AddRange(conflicts.AddsToApply.Cast<Difference>());
            result.AddRange(conflicts.DeletesToApply.Cast<Difference>());
            result.AddRange(conflicts.MovesToApply.Cast<Difference>());

            foreach (FileConflict fileConflict in conflicts.FilesModifiedOnSource)
                result.Add(fileConflict.Src);

            return result;
        }

        /// <summary>
        /// All three notifications only set the progress description; any raw fields are not used.
        /// </summary>
        void ApplyMerge.INotifyMessage.NotifyMsg(string msg)
        {
            SetDescription(msg);
        }

        void ApplyMerge.INotifyMessage.NotifyMerge(string msg, params object[] rawFields)
        {
            SetDescription(msg);
        }

        void ApplyMerge.INotifyMessage.NotifyRawError(string msg, params object[] rawFields)
        {
            SetDescription(msg);
        }

        void SetDescription(string msg)
        {
            if (mApplierProgress != null)
                mApplierProgress.SetDescription(msg);
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceTreeHandler mWkTreeHandler;
        IOperationsHandler mOpHandler;
        FastUpdateApplierProgress mApplierProgress;
    }
}
