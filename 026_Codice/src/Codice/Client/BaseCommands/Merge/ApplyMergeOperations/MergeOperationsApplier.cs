/*
 * Applies merge operations to a workspace on disk and records each applied change in the merge
 * store. ProcessDirectoryOperations sorts the merge's directory differences and opens one main
 * workspace transaction. Inside it, deletes and moves are applied as they come, plain adds are
 * batched into copy runs, and added xlinks are created last. Copies go through DiffsToApplyAdapter
 * and CopyOperationsApplier, and any occupied target path is swapped for a free one, with the swap
 * tracked in the caller's PathsInUse. The Undo methods reverse single moves, deletes and adds, and
 * the Timers object collects the elapsed ticks of each phase.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal class MergeOperationsApplier
    {
        internal MergeOperationsApplier(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount,
            MergePathResolver pathResolver,
            WritableXlinkConflictsFinder writableConflictFinder,
            WorkspaceNodeFinder wkNodeFinder,
            StoreMergedChanges changesStorer,
            ApplyMerge.Timers timers,
            StoreMergeProgress storeMergeProgress,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage mergeNotifier,
            MergeMoveAndDelete moveAndDelete,
            MergeWorkspaceOperations wkOps,
            IWorkspaceTreeHandler treeHandler,
            OperationsApplierPath operationsApplierPath,
            ConflictPath.ICheckPathInUse checkPathInUse)
        {
            mMoveAndDeleteOnDisk = moveAndDelete;
            mWkOps = wkOps;
            mTreeHandler = treeHandler;
            mStoreMergedChanges = changesStorer;
            mStoreMergeProgress = storeMergeProgress;
            mNotifyMergeMsg = mergeNotifier;
            mNotifyMergeProgress = progressNotifier;
            mWkInfo = wkInfo;
            mMergeSource = mergeSource;
            mMount = mount;
            mWkNodeFinder = wkNodeFinder;
            mPathResolver = pathResolver;
            mWritableConflictFinder = writableConflictFinder;
            mOperationsApplierPath = operationsApplierPath;
            mTimers = timers;
            mCheckPathInUse = checkPathInUse;
        }

        /// <summary>
        /// Sorting comes first, so operations are replayed in the order SortMergeOperations
        /// returns. When nothing is left to apply, the method returns before any transaction is
        /// opened.
        /// </summary>
        internal void ProcessDirectoryOperations(
            MergeResult merges,
            PathsInUse pathsInUse,
            ApplyMerge.MergeMode mergeMode,
            UpdateProgress updateProgress)
        {
            List<Difference> sortedOperations = GetSortedDirectoryOperations(merges);

            if (sortedOperations == null || sortedOperations.Count == 0)
                return;

            // Start tick for the ProcessDirectoryOperations timer, which is updated in the finally
            // block so the time is recorded even when an operation throws.
            int ini = Environment.TickCount;

            // Every delete, move and add below runs inside this one transaction. It is committed
            // in the finally block together with the stored merge changes.
            TransactionManager.Get().CreateMainWorkspaceTransaction(
                mWkInfo, LockingOperationType.Merge);

            try
            {
                // Adds are buffered so that consecutive adds download as one copy batch, and a
                // delete or move flushes the buffer first to keep the sorted order. For example,
                // Added a, Added b, Moved c, Added d gives a copy run of a and b, then the move,
                // then a run with d.
                List<Difference> pendingAdds = new List<Difference>();
                List<DiffXlinkChanged> addedXlinks = new List<DiffXlinkChanged>();

                foreach (Difference diff in sortedOperations)
                {
                    switch (diff.Status)
                    {
                        case Difference.DiffNodeStatus.Deleted:
                            FlushAddOperations(pendingAdds, pathsInUse, mergeMode, updateProgress);
                            ProcessDelete(diff);
                            updateProgress.AddAppliedOperation();
                            break;

                        case Difference.DiffNodeStatus.Added:
                            // Added xlinks are kept out of the copy batches and are created only
                            // after all other operations.
                            DiffXlinkChanged addedXlink = diff as DiffXlinkChanged;

                            if (addedXlink != null)
                            {
                                addedXlinks.Add(addedXlink);
                                break;
                            }

                            pendingAdds.Add(diff);
                            break;

                        case Difference.DiffNodeStatus.Moved:
                            FlushAddOperations(pendingAdds, pathsInUse, mergeMode, updateProgress);
                            ProcessMove(diff as DiffMoved, pathsInUse);
                            updateProgress.AddAppliedOperation();
                            break;
                    }
                }

                // Downloads the adds that followed the last delete or move.
                FlushAddOperations(pendingAdds, pathsInUse, mergeMode, updateProgress);

                foreach (DiffXlinkChanged addedXlink in addedXlinks)
                {
                    ProcessAddedXlink(addedXlink);
                    updateProgress.AddAppliedOperation();
                }
            }
            finally
            {
                // Runs even when an operation throws, so the transaction and the merge changes
                // recorded so far are committed.
                TransactionManager.Get().CommitMainWorkspaceTransaction(mWkInfo);
                mStoreMergedChanges.CommitMergeChanges();
                mTimers.UpdateTimer(ini, ref mTimers.ProcessDirectoryOperations);
            }

            // Progress is saved only when the loop finished without an exception, because a throw
            // skips this line.
            mStoreMergeProgress.SaveDifferences<Difference>(mMount.Mount, sortedOperations);
        }

        /// <summary>
        /// Downloads the revisions behind the given differences and reports which differences
        /// failed. failedCopies stays null when diffs is empty or when no revision failed.
        /// </summary>
        internal void ProcessCopies(
            List<Difference> diffs,
            CopyOperationsApplier.MergeDownloadOptions options,
            MergeChangeType type,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            out List<Difference> failedCopies)
        {
            failedCopies = null;

            if (diffs == null || diffs.Count == 0)
                return;

            int ini = Environment.TickCount;

            DiffsToApplyAdapter adapter = new DiffsToApplyAdapter(
                mWkInfo, mMount, mWkNodeFinder, mCheckPathInUse);
            // The adapter turns the differences into workspace nodes. The path-in-use records it
            // collects are merged into the caller's pathsInUse so later steps see them.
            adapter.Adapt(diffs, false);

            pathsInUse.AddPathInUseInfo(adapter.PathsInUse);

            // For a shelve source, the nodes get BranchId -1 before the download.
            if (IsShelveSource(mMergeSource))
                PromoteCopiedToShelveRevisions(adapter.WkNodes);

            List<RevisionInfo> failedRevs;
            CopyOperationsApplier.ProcessCopies(
                mWkInfo, mMount.RepSpec, adapter.WkNodes, options, type,
                mNotifyMergeProgress, mWkOps, mStoreMergedChanges,
                mNotifyMergeMsg, mTimers, updateProgress, out failedRevs);

            // Maps each failed revision back to its difference by comparing revision ids.
            failedCopies = GetFailedCopies(diffs, failedRevs);

            mTimers.UpdateTimer(ini, ref mTimers.ProcessModifiedOnSource);
        }

        /// <summary>
        /// Creates the xlink at the difference's workspace path. The xlink is first converted for
        /// the mount's repository and keeps the item's file-system protection; the result is then
        /// logged.
        /// </summary>
        internal void ProcessAddedXlink(DiffXlinkChanged add)
        {
            CopyOperationsApplier.ProcessAddedXlink(
                mOperationsApplierPath.GetDiffWkPath(add),
                Codice.Client.Common.Xlinks.XlinkResolver.Get().ConvertXlinkToClientXlink(
                    add.Xlink, mMount.RepSpec),
                add.ItemFSProtection,
                mWkOps,
                mStoreMergedChanges);

            LogAddedXlink(add);
        }

        /// <summary>
        /// Moves an item back from its merged location to its original one, and does nothing when
        /// both paths are equal.
        /// </summary>
        internal void UndoMove(DiffMoved moveToUndo, PathsInUse pathsInUse)
        {
            string srcPath = mOperationsApplierPath.GetMoveSrcWkPathToUndo(moveToUndo);
            string dstPath = mOperationsApplierPath.GetMoveDstWkPathToUndo(moveToUndo);

            if (srcPath == dstPath)
                return;

            // Only the source path is replaced by a free one if occupied, since the reverse move
            // lands the item there.
            srcPath = pathsInUse.TryFixUsedPath(srcPath, moveToUndo.ItemId, mCheckPathInUse);

            mNotifyMergeMsg.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UndoneMoveOperation),
                srcPath, dstPath));

            // The arguments are reversed compared with ProcessMove, so the item goes from dst back
            // to src.
            mMoveAndDeleteOnDisk.Move(dstPath, srcPath);

            mStoreMergedChanges.MovedItem(
                moveToUndo.ItemId, GetSourceRevIdForMoved(moveToUndo.RevInfo));

            mLog.InfoFormat("Undo move for item {0} from '{1}' to '{2}'",
                moveToUndo.ItemId, srcPath, dstPath);
        }

        internal void UndoDelete(
            Difference deleteToUndo,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress)
        {
            mNotifyMergeMsg.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UndoneDeleteOperation),
                deleteToUndo.Path));

            // The undo path is swapped for a free one when it is occupied; the swap is recorded in
            // pathsInUse before RestoreTree rebuilds the item there.
            string path = pathsInUse.TryFixUsedPath(
                mOperationsApplierPath.GetDiffWkPathToUndo(deleteToUndo),
                deleteToUndo.ItemId,
                mCheckPathInUse);

            RestoreTree.UndoDelete(
                mWkInfo, path, deleteToUndo, mMergeSource, mMount,
                mStoreMergedChanges, mWritableConflictFinder, mWkOps,
                mTreeHandler, mNotifyMergeProgress, mNotifyMergeMsg,
                mTimers, updateProgress);
        }

        /// <summary>
        /// Removes an added item from disk and records it as deleted.
        /// </summary>
        internal void UndoAdd(Difference addToUndo)
        {
            string path = mOperationsApplierPath.GetDiffWkPathToUndo(addToUndo);

            mNotifyMergeMsg.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UndoneAddOperation),
                addToUndo.Path));

            // The revision id is read from the workspace tree before the item is deleted. A result
            // of -2 means no delete is stored.
            long revId = GetRevIdForDeleted(path, addToUndo.RevInfo);

            // Preserve-changes is off here, unlike ProcessDelete, which passes true.
            mMoveAndDeleteOnDisk.Delete(addToUndo.RevInfo, path, false);

            StoreDeleteChange(addToUndo.ItemId, revId);

            mLog.InfoFormat("Undo add for item '{0}' ({1})",
                addToUndo.Path, addToUndo.ItemId);
        }

        internal void ProcessConflictCopy(
            Difference op,
            bool bIsAdded,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress)
        {
            string path = mOperationsApplierPath.GetDiffWkPath(op);

            // Only an added item gets a free path. An existing item is downloaded with
            // OverwriteExisting onto its current path and recorded as Replaced rather than Copied.
            if (bIsAdded)
                path = pathsInUse.TryFixUsedPath(path, op.ItemId, mCheckPathInUse);

            List<WorkspaceTreeNode> wkNodes = new List<WorkspaceTreeNode>()
            {
                Codice.Client.Common.WkTree.WorkspaceNodeBuilder.CreateStandardNode(
                    mMount.RepSpec, op.RevInfo, null, path, op.ItemFSProtection)
            };

            CopyOperationsApplier.MergeDownloadOptions options = bIsAdded ?
                CopyOperationsApplier.MergeDownloadOptions.None :
                CopyOperationsApplier.MergeDownloadOptions.OverwriteExisting;

            if (IsShelveSource(mMergeSource))
                PromoteCopiedToShelveRevisions(wkNodes);

            List<RevisionInfo> failedRevs;
            CopyOperationsApplier.ProcessCopies(
                mWkInfo, mMount.RepSpec, wkNodes, options,
                bIsAdded ? MergeChangeType.Copied : MergeChangeType.Replaced,
                mNotifyMergeProgress, mWkOps, mStoreMergedChanges,
                mNotifyMergeMsg, mTimers, updateProgress, out failedRevs);
        }

        internal void ProcessMove(DiffMoved move, PathsInUse pathsInUse)
        {
            string srcPath = mOperationsApplierPath.GetMoveSrcWkPath(move);
            string dstPath = mOperationsApplierPath.GetMoveDstWkPath(move);

            if (srcPath == dstPath)
                return;

            // When PathHelper reports the two paths as the same name on a case-insensitive file
            // system, the destination is not renamed, because the occupant of that path is the
            // moved item itself.
            if (!Codice.Client.Common.PathHelper.IsCaseInsensitiveFsSameName(srcPath, dstPath))
                dstPath = pathsInUse.TryFixUsedPath(dstPath, move.ItemId, mCheckPathInUse);

            DoProcessMove(srcPath, dstPath);

            // The move is recorded against the revision id, or against the parent id when the
            // revision has no id of its own.
            mStoreMergedChanges.MovedItem(move.ItemId, GetSourceRevIdForMoved(move.RevInfo));

            mLog.InfoFormat("Moved item {0} from '{1}' to '{2}'",
                move.ItemId, srcPath, dstPath);
        }

        /// <summary>
        /// Sets BranchId to -1 on every node that carries revision info; nodes without revision
        /// info are left unchanged.
        /// </summary>
        internal static void PromoteCopiedToShelveRevisions(List<WorkspaceTreeNode> wkNodes)
        {
            foreach (WorkspaceTreeNode wkNode in wkNodes)
            {
                if (wkNode.RevInfo == null)
                    continue;

                wkNode.RevInfo.BranchId = -1;
            }
        }

        internal void ProcessDelete(Difference deleted)
        {
            string path = mOperationsApplierPath.GetDiffWkPath(deleted);
            ProcessDelete(path, deleted);
        }

        internal void ProcessDelete(string path, Difference deleted)
        {
            // A null path is logged as an item not loaded in the workspace tree. Nothing is
            // deleted from disk and no change is recorded.
            if (path == null)
            {
                mLog.WarnFormat(
                    "The delete ({0}) cannot be applied on disk because the item ({1}) is not loaded in the wktree",
                    deleted.Path, deleted.ItemId);
                return;
            }

            // The revision id is read before the item is removed from disk.
            long revId = GetRevIdForDeleted(path, deleted.RevInfo);

            DoProcessDelete(deleted.RevInfo, path);

            StoreDeleteChange(deleted.ItemId, revId);

            mLog.InfoFormat("Delete item '{0}' ({1})", path, deleted.ItemId);
        }

        /// <summary>
        /// The sort is timed into GetSortedOperations, whether it returns or throws.
        /// </summary>
        List<Difference> GetSortedDirectoryOperations(MergeResult merges)
        {
            int ini = Environment.TickCount;

            try
            {
                return SortMergeOperations.Sort(
                    mWkInfo, mMount, mPathResolver, mTreeHandler, merges);
            }
            finally
            {
                mTimers.UpdateTimer(ini, ref mTimers.GetSortedOperations);
            }
        }

        void LogAddedXlink(DiffXlinkChanged add)
        {
            // Skips building the message when info logging is off.
            if (!mLog.IsInfoEnabled())
                return;

            // A protection of -1 prints as '-', and any other value prints in octal; for example,
            // 420 prints as 644.
            mLog.InfoFormat(
                "Added xlink '{0}' ({1}) target {2}{3}@{4}@{5} with FS protection {6}",
                add.Path,
                add.ItemId,
                add.Xlink.ChangesetGuid,
                add.Xlink.Writable ?
                    XlinkConstants.WRITABLE_XLINK :
                    XlinkConstants.READONLY_XLINK,
                add.Xlink.RelativeRepository ? "[relative]" : add.Xlink.RepSpec.Name,
                add.Xlink.RelativeServer ? "[relative]" : add.Xlink.RepSpec.Server,
                add.ItemFSProtection == -1 ?
                    "-" : Convert.ToString(add.ItemFSProtection, 8));
        }

        /// <summary>
        /// ApplyIncomingChanges mode downloads the batch with IncomingChanges options, and every
        /// other mode uses None. The list is cleared afterwards so the next flush starts empty.
        /// </summary>
        void FlushAddOperations(
            List<Difference> adds,
            PathsInUse pathsInUse,
            ApplyMerge.MergeMode mergeMode,
            UpdateProgress updateProgress)
        {
            if (adds.Count == 0)
                return;

            CopyOperationsApplier.MergeDownloadOptions options =
                mergeMode == ApplyMerge.MergeMode.ApplyIncomingChanges ?
                    CopyOperationsApplier.MergeDownloadOptions.IncomingChanges :
                    CopyOperationsApplier.MergeDownloadOptions.None;

            List<Difference> failedCopies;
            ProcessCopies(
                adds, options, MergeChangeType.Copied,
                pathsInUse, updateProgress, out failedCopies);

            adds.Clear();
        }

        void DoProcessMove(string src, string dst)
        {
            mNotifyMergeMsg.NotifyMerge(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgMergeGoingtomerge),
                    dst),
                "DO_MOVED", src, dst);

            mMoveAndDeleteOnDisk.Move(src, dst);

            mNotifyMergeMsg.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMoved),
                src, dst));
        }

        void DoProcessDelete(RevisionInfo revInfo, string path)
        {
            mNotifyMergeMsg.NotifyMerge(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgMergeGoingtomerge),
                    path),
                "DO_DELETED", path);

            mMoveAndDeleteOnDisk.Delete(revInfo, path, true);

            mNotifyMergeMsg.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageRemoveItem),
                path));
        }

        /// <summary>
        /// Returns null when nothing failed. Otherwise it returns, for each failed revision, every
        /// difference whose revision info has the same id; differences without revision info are
        /// skipped.
        /// </summary>
        List<Difference> GetFailedCopies(
            List<Difference> diffs, List<RevisionInfo> failedRevs)
        {
            if (failedRevs == null || failedRevs.Count == 0)
                return null;

            List<Difference> result = new List<Difference>();

            foreach (RevisionInfo failedRev in failedRevs)
            {
                foreach (Difference diff in diffs)
                {
                    if (diff.RevInfo == null || diff.RevInfo.Id != failedRev.Id)
                        continue;

                    result.Add(diff);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the revision's own id when it is 0 or more, and its parent id otherwise; for
        /// example, Id -1 with ParentId 57 gives 57.
        /// </summary>
        static long GetSourceRevIdForMoved(RevisionInfo movedRevInfo)
        {
            if (movedRevInfo.Id > -1)
                return movedRevInfo.Id;

            return movedRevInfo.ParentId;
        }

        /// <summary>
        /// Returns -1 when there is no revision info. Otherwise it returns the workspace node's id
        /// if positive, else its parent id if positive, else -2; for example, node Id -1 with
        /// ParentId 12 gives 12, and a missing node gives -2.
        /// </summary>
        long GetRevIdForDeleted(string path, RevisionInfo revisionInfo)
        {
            if (revisionInfo == null)
                return -1;

            WorkspaceTreeNode wkNode = mTreeHandler.WkGetWorkspaceTreeNode(path);

            if (wkNode == null || wkNode.RevInfo == null)
                return WRONG_OR_LOCAL_REVISION_ID;

            if (IsServerRevision(wkNode.RevInfo.Id))
                return wkNode.RevInfo.Id;

            if (IsServerRevision(wkNode.RevInfo.ParentId))
                return wkNode.RevInfo.ParentId;

            return WRONG_OR_LOCAL_REVISION_ID;
        }

        /// <summary>
        /// Only -2 suppresses the record, so the -1 returned for missing revision info is still
        /// stored as a deletion.
        /// </summary>
        void StoreDeleteChange(object itemId, long revId)
        {
            if (revId == WRONG_OR_LOCAL_REVISION_ID)
                return;

            mStoreMergedChanges.DeletedItem(itemId, revId);
        }

        /// <summary>
        /// Only ids above zero count as server revisions, so 0 and negative ids do not.
        /// </summary>
        bool IsServerRevision(long revId)
        {
            return revId > 0;
        }

        /// <summary>
        /// A source changeset id below -1 marks a shelve source; -1 itself does not.
        /// </summary>
        static bool IsShelveSource(MergeSource mergeSource)
        {
            return mergeSource.srcCsetId < -1;
        }

        /// <summary>
        /// Sentinel meaning there is no server revision to record. It differs from -1, which
        /// GetRevIdForDeleted returns when the revision info is missing.
        /// </summary>
        const long WRONG_OR_LOCAL_REVISION_ID = -2;

        MergeMoveAndDelete mMoveAndDeleteOnDisk;
        MergeWorkspaceOperations mWkOps;
        IWorkspaceTreeHandler mTreeHandler;
        WorkspaceInfo mWkInfo;
        MergeSource mMergeSource;
        ApplyMerge.INotifyMessage mNotifyMergeMsg;
        MergePathResolver mPathResolver;
        WorkspaceNodeFinder mWkNodeFinder;
        OperationsApplierPath mOperationsApplierPath;
        ApplyMerge.Timers mTimers;
        ConflictPath.ICheckPathInUse mCheckPathInUse;
        StoreMergedChanges mStoreMergedChanges;
        StoreMergeProgress mStoreMergeProgress;
        MountPointWithPath mMount;
        NotifyMergeProgress mNotifyMergeProgress;
        WritableXlinkConflictsFinder mWritableConflictFinder;

        /// <summary>
        /// One logger for the Merge category, shared by all instances.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
