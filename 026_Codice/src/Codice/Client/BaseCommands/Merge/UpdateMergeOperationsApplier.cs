/*
 * Applies an already computed merge result to one mount of a workspace, changing both its tree and
 * its files on disk, during an update merge. ProcessOperationsForUpdateMerge sorts the differences
 * and then opens a main workspace transaction. Inside it, added items are batched and flushed
 * before each delete or move, so the sorted order is kept. It then loads files modified only on
 * the source and refreshes revision info for discarded same-content changes. The path resolver
 * built in the constructor is shared by the sort, the path helper and every delete and move.
 * UpdateXlink separately rebuilds a writable xlink node and sets its expansion rules.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;   
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;



namespace Codice.Client.BaseCommands.Merge
{
    internal class UpdateMergeOperationsApplier
    {

        internal UpdateMergeOperationsApplier(
            WorkspaceInfo wkInfo, 
            WorkspaceNodeFinder wkNodeFinder, 
            IWorkspaceTreeHandler workspaceTreeHandler,
            IOperationsHandler opHandler,
            ApplyMerge.INotifyMessage mergeNotifier,
            MountPointWithPath mount)
        {
            mOpHandler = opHandler;
            mWorkspaceTreeHandler = workspaceTreeHandler;
            mWkInfo = wkInfo;
            mMount = mount;

            // One resolver per applier keeps every path lookup for this mount consistent: sorting,
            // workspace paths, deletes and moves all use it.
            mPathResolver = MergePathResolverBuilder.BuildPathResolver(mount, wkNodeFinder);

            mAppPath = new OperationsApplierPath(mWkInfo, mPathResolver);

            mDiffsAdapter = new ApplyMergeOperations.DiffsToApplyAdapter(
                mWkInfo, mount, wkNodeFinder, new CheckPathUsedInWorkspace(
                    mWorkspaceTreeHandler));

            // The loader is created once and reused for every batch of added or source-modified
            // items.
            mItemLoader = new ItemOnDiskLoader(wkInfo, mount.RepSpec,
                mergeNotifier, null);
        }

        internal void ProcessOperationsForUpdateMerge(
            MergeResult merges)
        {
            // Sorting happens before the transaction opens. If the result is null or empty, only
            // the source-only modifications and the warnings are handled.
            List<Difference> sortedOps = SortMergeOperations.Sort(mWkInfo,
                mMount, mPathResolver, mWorkspaceTreeHandler, merges);

            TransactionManager.Get().CreateMainWorkspaceTransaction(
                mWkInfo, LockingOperationType.Merge);

            try
            {
                if (sortedOps != null && sortedOps.Count != 0)
                    DoProcessOperationsForUpdateMerge(sortedOps);

                // Files changed only on the source are not part of the sorted operations. Their
                // source differences are loaded as one more batch, the same way as adds.
                List<Difference> diffsToProcess = GetDiffsFromModifiedsOnlyOnSource(
                    merges.ResultConflicts.FilesModifiedOnSource);

                ProcessCopiedsForUpdateMerge(diffsToProcess);

                ProcessSameContentWarnings(merges.ResultConflicts.DiscardedChangedsWarnings);
                return;
            }
            finally
            {
                // The commit runs even when a step throws, so the transaction opened above is
                // always closed.
                TransactionManager.Get().CommitMainWorkspaceTransaction(mWkInfo);
            }
        }

        void ProcessSameContentWarnings(
            List<DiffChanged> sameContentWarnings)
        {
            if (sameContentWarnings.Count == 0)
                return;

            // Collects only the nodes whose revision actually changes, so OpLoadItems is called
            // once for the whole batch, or not at all.
            List<WorkspaceTreeNode> updatedPadding = new List<WorkspaceTreeNode>();
            foreach (DiffChanged diff in sameContentWarnings)
            {
                string wkPath = mAppPath.GetDiffWkPath(diff);
                // A difference with no workspace path, no tree node or no revision info is skipped
                // rather than treated as an error.
                if (string.IsNullOrEmpty(wkPath))
                    continue;

                WorkspaceTreeNode wkNode = mWorkspaceTreeHandler.WkGetWorkspaceTreeNode(
                    wkPath);

                if (wkNode == null || wkNode.RevInfo == null)
                {
                    continue;
                }

                // For example, if the node already holds revision id 42 and the difference also
                // carries 42, nothing is updated for that path.
                if (wkNode.RevInfo.Id == diff.RevInfo.Id)
                {
                    continue;
                }

                WorkspaceTreeNode.Update.UpdateRevisionInfo(wkNode, diff.RevInfo);
                updatedPadding.Add(wkNode);
            }

            if (updatedPadding.Count == 0)
            {
                return;
            }

            mOpHandler.OpLoadItems(mWkInfo, updatedPadding);
        }

        internal void UpdateXlink(
            MountPointWithPath mount, 
            MountPointWithPath xlinkMount,
            ClientWritableXlinkConflict wConflict,
            BranchInfo brInfo)
        {
            IList<ExpansionRule> expansionRules = ExpansionRulesMergeResolver.
                MergeExpansionRulesFromWritableXlinkConflict(
                    mount.RepSpec, xlinkMount.RepSpec, xlinkMount.MountPath,
                    wConflict, brInfo);

            ClientXlink xlink = XlinkResolver.Get().ConvertXlinkToClientXlink(
                wConflict.Src.Xlink, mount.RepSpec);

            // The xlink's mount path is mapped to a workspace path, and the node currently at that
            // path supplies the fields that the new xlink node keeps.
            string xlinkWkPath = mAppPath.GetWorkspacePath(xlinkMount.MountPath);

            WorkspaceTreeNode currentRootNote = mWorkspaceTreeHandler.
                GetWorkspaceTree(mWkInfo, xlinkWkPath, false);

            // The replacement node keeps the current node's revision, local info, protection and
            // file index. It swaps in only the xlink and its resolved repository spec.
            XlinkWorkspaceTreeNode xlinkNode = new XlinkWorkspaceTreeNode(
                XlinkResolver.Get().GetValidRepositorySpec(xlink, mount.RepSpec),
                currentRootNote.RevInfo, currentRootNote.LocalInfo, xlinkWkPath,
                currentRootNote.ItemFsProtection, xlink, currentRootNote.FileIndex);

            // The xlink node is loaded into the tree before its expansion rules are updated at the
            // same path.
            mOpHandler.OpLoadItems(mWkInfo, new WorkspaceTreeNode[] { xlinkNode });

            mOpHandler.UpdateExpansionRulesWithoutCreatingChange(
                xlinkWkPath, expansionRules);
        }

        List<Difference> GetDiffsFromModifiedsOnlyOnSource(
            MergeConflictArray modifiedOnSource)
        {
            List<Difference> list = new List<Difference>();

            foreach (FileConflict node in modifiedOnSource)
            {
                list.Add(node.Src);
            }

            return list;
        }

        void DoProcessOperationsForUpdateMerge(
            List<Difference> sortedOps)
        {
            List<Difference> adds = new List<Difference>();

            for (int i = 0; i < sortedOps.Count; i++)
            {
                Difference op = sortedOps[i];

                // Without this flag, adds at the end of the list would be collected but never
                // flushed. For example, with Added, Added, Deleted, Added: the first two are
                // batched and flushed when the delete arrives. The last add is flushed immediately
                // because it is the final operation.
                bool alreadyOnLastOp = i == sortedOps.Count - 1;

                if (op.Status == Difference.DiffNodeStatus.Added)
                {
                    adds.Add(op);

                    if (!alreadyOnLastOp)
                        continue;
                }

                // Reached for every non-add operation, and for an add only when it is last.
                // Statuses other than Deleted or Moved just flush the pending adds.
                FlushAddOperationsForUpdateMerge(adds);

                if (op.Status == Difference.DiffNodeStatus.Deleted)
                    ProcessDeleteForUpdateMerge(op);
                else if (op.Status == Difference.DiffNodeStatus.Moved)
                    ProcessMoveForUpdateMerge(op as DiffMoved);
            }
        }

        void FlushAddOperationsForUpdateMerge(
            List<Difference> adds)
        {
            if (adds.Count == 0)
                return;

            // The batch is cleared after processing, so the same list object collects the next run
            // of adds.
            ProcessCopiedsForUpdateMerge(adds);
            adds.Clear();
        }

        void ProcessCopiedsForUpdateMerge(List<Difference> copieds)
        {
            if (copieds.Count == 0)
                return;

            // The loop below indexes WkNodes by the positions in copieds, so Adapt must leave one
            // workspace node per difference, in the same order.
            mDiffsAdapter.Adapt(copieds, true);

            for (int i = 0; i < copieds.Count; i++)
            {
                ItemOnDiskLoader.DiskStatus diskStatus =
                    mItemLoader.GetDiskStatus(mDiffsAdapter.WkNodes[i],
                        true, false, mWkInfo.IsDynamic);

                mItemLoader.LoadItemOnDisk(mDiffsAdapter.WkNodes[i], diskStatus);
            }

            // Pending downloads started by the per-item disk loads are completed before the nodes
            // are registered in the workspace tree.
            mItemLoader.GetDownloader().DownloadPending();

            mOpHandler.OpLoadItems(mWkInfo, mDiffsAdapter.WkNodes);
        }

        void ProcessDeleteForUpdateMerge(Difference del)
        {
            string difPath = mPathResolver.GetDifferencePath(del);
            string wkPath = mAppPath.GetWorkspacePath(difPath);

            // The subtree is fetched before the item is unloaded, so the disk deletion still
            // receives the node.
            WorkspaceTreeNode node = mWorkspaceTreeHandler.GetWorkspaceTree(
                mWkInfo, wkPath, true);

            mOpHandler.OpUnloadItem(wkPath);
            RmControlledCmdImpl.DeleteOnDisk(wkPath, del.IsDirectory, node, true);

            // The difference's path is replaced with the resolved path, so later readers of this
            // difference see the path that was actually used.
            del.SetPath(difPath);
        }

        void ProcessMoveForUpdateMerge(DiffMoved move)
        {
            string srcMovePath = mPathResolver.GetMovedSrcPath(move);
            string dstMovePath = mPathResolver.GetMovedDstPath(move);

            string wkSrcMovePath = mAppPath.GetWorkspacePath(srcMovePath);
            string wkDstMovePath = mAppPath.GetWorkspacePath(dstMovePath);

            // The destination is passed by ref and may be adjusted. Both the tree move and the
            // disk move then use the adjusted path, while the difference keeps the resolved,
            // unadjusted paths.
            MoveCmdImpl.PrepareMoveOnDisk(wkSrcMovePath, ref wkDstMovePath, false);

            // The tree is moved before the files on disk, using the operation that creates no
            // changes.
            mOpHandler.OpMoveWithoutCreatingChanges(wkSrcMovePath, wkDstMovePath);

            MoveCmdImpl.MoveOnDisk(wkSrcMovePath, wkDstMovePath);

            move.SetSourcePath(srcMovePath);
            move.SetPath(dstMovePath);
        }

        ItemOnDiskLoader mItemLoader;
        OperationsApplierPath mAppPath;
        /// <summary>
        /// Holds the workspace nodes of the most recent Adapt call, read by index right after each
        /// call.
        /// </summary>
        ApplyMergeOperations.DiffsToApplyAdapter mDiffsAdapter;
        WorkspaceInfo mWkInfo;
        MergePathResolver mPathResolver;

        MountPointWithPath mMount;
        IOperationsHandler mOpHandler;
        IWorkspaceTreeHandler mWorkspaceTreeHandler;
    }
}
