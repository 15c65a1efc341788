/*
 * Reverts pending workspace changes under given paths, restoring disk content and workspace tree
 * nodes for checkouts, additions, deletions, moves, copies and replacements. UndoCheckout locks
 * the workspace, turns client paths into cm paths and rejects path sets that would leave dependent
 * changes behind (CheckDependencies). UndoChanges then walks each path inside a workspace
 * transaction, and UndoChange sends each change node to a handler that marks local items private,
 * moves items back or queues downloads on mDownloader. A WalkInfo carries flags, parked moves and
 * per-mount unlock lists through the recursion. Parked moves are retried, downloads flushed and
 * locks released before commit; on failure, parked items are moved back and the transaction rolled
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Download;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.BaseCommands.Unco;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn.dependencies;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Merge;
using Codice.CM.WorkspaceServer.Tree;
using Codice.Client.Common.Threading;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// One instance keeps state between calls: mMountPointResolver is built on first use and
    /// dropped when an xlink node is undone, and mMissingRevisionsPathsToUnloadFromWk collects
    /// paths during a walk that UndoChanges hands to UnloadItems.
    /// </summary>
    public class UndoCheckoutCmdImpl : CmdImpl
    {
        private static readonly ILog mLog = LogManager.GetLogger("UndoCheckout");

        /// <summary>
        /// Groups, for one mount point, the workspace paths and revisions that UnlockItems passes
        /// to UnLockMountItems in a single call. AddChgToUnlock appends to Paths and RevInfos
        /// together, so entry i of one list belongs with entry i of the other.
        /// </summary>
        class MountUnlockInfo
        {
            internal readonly MountPointWithPath Mount;
            internal readonly List<string> Paths = new List<string>();
            internal readonly List<RevisionInfo> RevInfos = new List<RevisionInfo>();

            internal MountUnlockInfo(MountPointWithPath mount)
            {
                Mount = mount;
            }
        }

        /// <summary>
        /// State shared by every recursive step of one undo walk. SolvePendingMoves builds a second
        /// instance that shares UnlockInfo but has different flags, so unlock lists from both walks
        /// reach the single UnlockItems call at the end of UndoChanges.
        /// </summary>
        class WalkInfo
        {
            internal UndoCheckoutModifiers Flags;
            /// <summary>
            /// Cm paths of the temporary locations where LeftMoveAsPending parked moved items whose
            /// source slot was taken. SolvePendingMoves replays them once the first walk is over.
            /// </summary>
            internal IList<string> PendingMoves = new List<string>();
            /// <summary>
            /// Cm paths whose checked-out files must not be added to the unlock lists.
            /// IsUnlockNeeded checks paths against this list.
            /// </summary>
            internal IList<string> SkippedLockCmPaths;
            /// <summary>
            /// Keyed by mount so that all files from one mount are unlocked in one operation.
            /// </summary>
            internal Dictionary<MountPointWithPath, MountUnlockInfo> UnlockInfo;

            /// <summary>
            /// Maps each parked temporary cm path to the workspace path the item was moved away
            /// from. SolvePendingMoves shows this path in notifications, and RevertPendingMoves
            /// uses it as the target when moving the item back after a failure.
            /// </summary>
            internal Dictionary<string, string> PendingMoveOriginalPaths;

            internal WalkInfo(
                UndoCheckoutModifiers flags,
                IList<string> skippedLockCmPaths)
            {
                Flags = flags;
                PendingMoves = new List<string>();
                UnlockInfo = new Dictionary<MountPointWithPath, MountUnlockInfo>();
                // A null argument becomes an empty list, so IsUnlockNeeded can always pass this
                // field to PathHelper.Contains.
                SkippedLockCmPaths = skippedLockCmPaths != null
                    ? skippedLockCmPaths
                    : new List<string>();
                PendingMoveOriginalPaths = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Hooks for revisions whose changeset IsDeletedChangeset reports as deleted.
        /// GetRevisionToDownload supplies a substitute revision, or null when there is none.
        /// FillGameUiHeadTree runs once before a walk on a GameUI workspace.
        /// </summary>
        public interface IDeletedChangeset
        {
            bool IsDeletedChangeset(RepositorySpec repSpec, long csetId);

            RevisionInfo GetRevisionToDownload(
                MountPointId mountId,
                RepositorySpec repSpec,
                long itemId);

            void FillGameUiHeadTree(WorkspaceInfo wkInfo);
        }

        /// <summary>
        /// When TryGetHeadRevisionForItem returns true, RestoreDeletedFile and DownloadFileRevision
        /// download the revision it returns instead of the base revision, and they pass the
        /// conflicted flag on to the downloader.
        /// </summary>
        public interface IIncomingChangesFileConflict
        {
            bool TryGetHeadRevisionForItem(
                MountPointId mountId,
                long itemId,
                out RevisionInfo revInfo);
        }

        /// <summary>
        /// Builds every collaborator from process-wide accessors (CmConnection, TransactionManager,
        /// XlinkResolver, RepositorySpecResolverProvider). The same UncoDeletedChangeset instance
        /// goes to both mDeletedChangeset and mTreeProvider, so deleted-changeset handling agrees
        /// between tree building and downloads.
        /// </summary>
        public UndoCheckoutCmdImpl(
            WorkspaceInfo wkInfo,
            ICmdNotifier notifier,
            IProgressNotifier progressNotifier)
            : base(notifier)
        {
            mWkInfo = wkInfo;

            mProgressNotifier = progressNotifier;

            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mOpHandler = CmConnection.Get().GetOperationsHandler();
            mTrManager = Codice.CM.WorkspaceServer.TransactionManager.Get();

            mItemHandlerProvider = CmConnection.Get();

            mDiskHandler = new DiskHandler();

            mXlinkResolver = XlinkResolver.Get();

            mRepSpecResolver = RepositorySpecResolverProvider.Get();

            // The read-only setter is built before the downloader because BuildUncoFileDownloader
            // receives it. The file preservers are given the same instance later.
            mReadOnlySetter = ReadOnlySetter.CreateForWorkspace(mWkInfo);

            mDownloader = BuildUncoFileDownloader.ForWorkspace(
                mWkInfo, mTreeHandler, mReadOnlySetter);

            mCloakedRulesLoader = new CloakedRulesLoader(GlobalConfig.Instance, mWkInfo.ClientPath, true);

            mDeletedChangeset = new UncoDeletedChangeset(
                mItemHandlerProvider,
                mRepSpecResolver,
                new UncoDeletedChangeset.GameUiHeadLoader());

            mIncomingChangesFileConflict = new UncoIncomingChangesFileConflict(wkInfo);

            mTreeProvider = new UncoTreeProvider(
                mWkInfo,
                mTreeHandler,
                mRepSpecResolver,
                mXlinkResolver,
                mItemHandlerProvider,
                mCloakedRulesLoader,
                mDeletedChangeset);

            mXlinkEditionChecker = new XlinkEditionChecker(mWkInfo, mTreeHandler);
        }

        /// <summary>
        /// Injection constructor. mProgressNotifier stays null here, so every progress call is
        /// skipped through its null checks. mDeletedChangeset may be null; all its uses check for
        /// that first. mReadOnlySetter is still built from wkInfo rather than injected.
        /// </summary>
        public UndoCheckoutCmdImpl(
            WorkspaceInfo wkInfo,
            ICmdNotifier notifier,
            IWorkspaceTreeHandler treeHandler,
            IOperationsHandler opHandler,
            ITransactionManager trManager,
            IItemHandlerProvider itemHandlerProvider,
            IUncoFileDownloader downloader,
            IDiskHandler diskHandler,
            IXlinkResolver xlinkResolver,
            IRepositorySpecResolver repSpecResolver,
            ICloakedRulesLoader cloakedRulesLoader,
            IDeletedChangeset deletedChangeset,
            IIncomingChangesFileConflict incomingChangesFileConflict)
            : base(notifier)
        {
            mWkInfo = wkInfo;

            mTreeHandler = treeHandler;
            mOpHandler = opHandler;
            mTrManager = trManager;
            mItemHandlerProvider = itemHandlerProvider;

            mDownloader = downloader;
            mDiskHandler = diskHandler;

            mXlinkResolver = xlinkResolver;

            mRepSpecResolver = repSpecResolver;

            mReadOnlySetter = ReadOnlySetter.CreateForWorkspace(mWkInfo);

            mCloakedRulesLoader = cloakedRulesLoader;

            // The tree provider gets the injected deletedChangeset, the same object stored in
            // mDeletedChangeset a few lines below.
            mTreeProvider = new UncoTreeProvider(
                mWkInfo,
                mTreeHandler,
                mRepSpecResolver,
                mXlinkResolver,
                mItemHandlerProvider,
                cloakedRulesLoader,
                deletedChangeset);

            mXlinkEditionChecker = new XlinkEditionChecker(mWkInfo, mTreeHandler);

            mDeletedChangeset = deletedChangeset;
            mIncomingChangesFileConflict = incomingChangesFileConflict;
        }

        #region Public Methods

        /// <summary>
        /// Entry point. The workspace lock is held for the whole call and released in finally, even
        /// when CheckDependencies or the walk throws.
        /// </summary>
        public void UndoCheckout(IList<string> paths, IList<string> skippedLocks, UndoCheckoutModifiers flags)
        {
            mTrManager.LockWorkspace(mWkInfo, LockingOperationType.Undo);

            try
            {
                TreeChangedNode chgRoot = mTreeHandler.GetChangesTree(mWkInfo);
                // A null changes tree means nothing is pending; only merge links are cleared
                // before returning.
                if (chgRoot == null)
                {
                    mOpHandler.OpCleanMergeLinks(mWkInfo);
                    return;
                }

                // Returns null when paths is null, in which case the undo block below is skipped
                // and only the cleanup steps run.
                List<string> uncoCmPaths = GetUncoCmPaths(paths, flags);

                // The merges tied to the requested paths are worked out from the changes tree as
                // it stood before anything is undone; they are used only at the end of the call.
                var mergeLinksInvolvedInUndoCheckout = 
                    UncoInvolvedMergesFinder
                        .GetUncoInvolvedMerges(
                            uncoCmPaths,
                            chgRoot,
                            IsFlagEnabled(flags, UndoCheckoutModifiers.Recurse),
                            MergesChangesDataStore.ReadMergeChangesInfoList(mWkInfo),
                            mXlinkEditionChecker);

                if (uncoCmPaths != null
                    && uncoCmPaths.Count > 0)
                {
                    // Throws CmClientException before anything on disk or in the tree is touched,
                    // so a rejected path set leaves the workspace as it was.
                    CheckDependencies(uncoCmPaths, chgRoot, flags);

                    if (mDeletedChangeset != null
                        && mTreeHandler.IsGameUIWorkspace(mWkInfo))
                    {
                        // flags is an enum passed by value, so adding HandleDeletedChangesets
                        // affects only this call and the walk it starts.
                        flags |= UndoCheckoutModifiers.HandleDeletedChangesets;
                        mDeletedChangeset.FillGameUiHeadTree(mWkInfo);
                    }

                    // Skipped locks arrive as client paths and are converted the same way as the
                    // undo paths. A null list stays null, and WalkInfo then replaces it with an
                    // empty one.
                    UndoChanges(
                        uncoCmPaths,
                        ConverToCmPaths(skippedLocks),
                        flags,
                        UncoTreeOperations.Build(mWkInfo));
                }

                // After the walk: structure changes are always cleaned; if no changes remain,
                // every merge link is dropped; otherwise only the merge links involved in this
                // undo are removed, and none at all when that set is empty.
                mOpHandler.OpCleanStructureChanges(mWkInfo);

                if (!mTreeHandler.HasChanges(mWkInfo))
                {
                    mOpHandler.OpCleanMergeLinks(mWkInfo);
                    return;
                }

                if (mergeLinksInvolvedInUndoCheckout.Count == 0)
                    return;

                mOpHandler.OpCleanMerges(mWkInfo, mergeLinksInvolvedInUndoCheckout);
            }
            finally
            {
                mTrManager.UnlockWorkspace(mWkInfo);
            }
        }

        /// <summary>
        /// Runs the walk directly with no skipped locks. Unlike UndoCheckout, it takes no workspace
        /// lock, does no dependency check and does not add HandleDeletedChangesets. The caller's
        /// list is sorted in place.
        /// </summary>
        public void UndoCiSameDataPaths(List<string> uncoCmPaths, UndoCheckoutModifiers flags)
        {
            UndoChanges(uncoCmPaths, null, flags, UncoTreeOperations.Build(mWkInfo));
        }

        /// <summary>
        /// Repeats the GameUI preparation of UndoCheckout and then walks with tree operations
        /// supplied by the caller instead of UncoTreeOperations.Build.
        /// </summary>
        public void UndoChangesForTesting(
            List<string> uncoCmPaths,
            IList<string> skippedLocksCmPaths,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (mDeletedChangeset != null
                && mTreeHandler.IsGameUIWorkspace(mWkInfo))
            {
                flags |= UndoCheckoutModifiers.HandleDeletedChangesets;
                mDeletedChangeset.FillGameUiHeadTree(mWkInfo);
            }

            UndoChanges(uncoCmPaths, skippedLocksCmPaths, flags, uncoTreeOperations);
        }

        #endregion

        #region UndoChanges

        /// <summary>
        /// Undoes each requested cm path inside one workspace transaction. The list is sorted with
        /// PathHelper's path sorter and then reversed, so paths are visited in the opposite of that
        /// sorter's order. Both steps modify the caller's list.
        /// </summary>
        void UndoChanges(
            List<string> uncoCmPaths,
            IList<string> skippedLocksCmPaths,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            uncoCmPaths.Sort(PathHelper.GetPathMatchSorter());
            uncoCmPaths.Reverse();

            WalkInfo walkInfo = new WalkInfo(flags, skippedLocksCmPaths);

            // The transaction is opened before the reader lock and committed after the lock is
            // released. The catch covers both, so a failure anywhere rolls the transaction back.
            mTrManager.CreateWorkspaceTransaction(mWkInfo, LockingOperationType.Undo);

            try
            {
                // The reader lock covers the walk and every download flush. The finally releases
                // it before the catch reverts moves and rolls back.
                uncoTreeOperations.AcquireWkReaderLock();
                try
                {
                    foreach (string cmPath in uncoCmPaths)
                    {
                        mLog.InfoFormat("Going to unco the item: {0}", cmPath);
                        UndoCheckout(cmPath, walkInfo, uncoTreeOperations);
                    }

                    // Downloads queued by the walk are written before parked moves are replayed.
                    // They are flushed again after SolvePendingMoves and UnloadItems so that files
                    // queued during the replay land too, and only then are locks released.
                    mDownloader.DownloadPending();

                    SolvePendingMoves(walkInfo, uncoTreeOperations);

                    // Unloads the paths that DownloadFileRevision recorded when no substitute
                    // revision existed for a deleted changeset.
                    UnloadItems(mMissingRevisionsPathsToUnloadFromWk, mOpHandler);

                    mDownloader.DownloadPending();

                    UnlockItems(mWkInfo, walkInfo.UnlockInfo.Values, mOpHandler);
                }
                finally
                {
                    uncoTreeOperations.RelaseWkReaderLock();
                }

                mTrManager.CommitWorkspaceTransaction(mWkInfo);
            }
            catch
            {
                RevertPendingMoves(walkInfo);

                mTrManager.RollbackWorkspaceTransaction(mWkInfo);
                throw;
            }
        }

        /// <summary>
        /// Moves each parked item from its temporary location back to its original path. It does
        /// nothing with KeepLocalChanges, because in that mode LeftMoveAsPending moved nothing on
        /// disk.
        /// </summary>
        void RevertPendingMoves(WalkInfo walkInfo)
        {
            if (walkInfo == null ||
                IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.KeepLocalChanges))
                return;

            foreach (KeyValuePair<string, string> pendingMoveInfo in walkInfo.PendingMoveOriginalPaths)
            {
                // Keys are temporary cm paths. They become workspace paths using the separator
                // found in the key itself.
                string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath,
                    pendingMoveInfo.Key,
                    PathHelper.GetDirectorySeparatorChar(pendingMoveInfo.Key));

                string originalPath = pendingMoveInfo.Value;
                try
                {
                    MoveOnDisk(workspacePath, originalPath);
                }
                catch (Exception ex)
                {
                    // Each failure is logged and swallowed, so the remaining items are still tried
                    // and the rollback in UndoChanges still runs.
                    mLog.WarnFormat("Exception cleaning up temporary file {0}: {1}", workspacePath, ex.Message);
                }
            }
        }

        /// <summary>
        /// True only if every bit of flag is set. Example: flags = Recurse|Silent with flag =
        /// Recurse gives (flags &amp; Recurse) == Recurse, which is true; a combined flag needs all
        /// of its bits.
        /// </summary>
        internal static bool IsFlagEnabled(UndoCheckoutModifiers flags, UndoCheckoutModifiers flag)
        {
            return (flags & flag) == flag;
        }

        /// <summary>
        /// Computes the workspace configuration and returns false when the working mode code is
        /// "SH" or "LB", and true for any other code.
        /// </summary>
        internal static bool IsAllowedUpdateOnDeletedObject(WorkspaceInfo wkInfo, bool bIsMachineReadable)
        {
            WorkspaceConfigurationCalculator wkConfCalc = new WorkspaceConfigurationCalculator();
            wkConfCalc.Calculate(wkInfo, bIsMachineReadable);

            if (wkConfCalc.GetWorkingModeCode().Equals("SH"))
                return false;

            if (wkConfCalc.GetWorkingModeCode().Equals("LB"))
                return false;

            return true;
        }

        /// <summary>
        /// Asks the operations handler to unload each recorded path, one call per entry. An empty
        /// list does nothing.
        /// </summary>
        static void UnloadItems(
            List<string> missingRevisionsPathsToUnloadFromWk,
            IOperationsHandler opHandler)
        {
            if (missingRevisionsPathsToUnloadFromWk.Count == 0)
                return;

            foreach (string cmPath in missingRevisionsPathsToUnloadFromWk)
                opHandler.OpUnloadItem(cmPath);
        }

        /// <summary>
        /// Issues one UnLockMountItems call per mount and skips mounts whose path list is empty.
        /// </summary>
        static void UnlockItems(
            WorkspaceInfo wkInfo,
            ICollection<MountUnlockInfo> unlockInfos,
            IOperationsHandler opHandler)
        {
            foreach (MountUnlockInfo unlockInfo in unlockInfos)
            {
                if (unlockInfo.Paths.Count == 0)
                    continue;

                opHandler.UnLockMountItems(
                    wkInfo,
                    unlockInfo.Mount,
                    unlockInfo.Paths,
                    unlockInfo.RevInfos);
            }
        }

        /// <summary>
        /// Replays the moves parked by LeftMoveAsPending. Each queued destination is checked with
        /// IsValidMove; one whose source parent is still moved away or deleted goes back to the end
        /// of the queue and is retried after the others.
        /// </summary>
        void SolvePendingMoves(WalkInfo walkInfo, IUncoTreeOperations uncoTreeOperations)
        {
            if (walkInfo.PendingMoves.Count == 0)
                return;

            TreeChangedNode chgRoot = uncoTreeOperations.GetInternalChgRoot();

            Queue pendingMovesChg = GetPendingMovesChg(chgRoot, walkInfo.PendingMoves);

            while (pendingMovesChg.Count > 0)
            {
                TreeMovedNode mvDst = pendingMovesChg.Dequeue() as TreeMovedNode;

                if (!IsValidMove(mvDst))
                {
                    pendingMovesChg.Enqueue(mvDst);
                    continue;
                }

                string dstCmPath = GetNodeCmPath(mvDst);

                // The replay WalkInfo drops Recurse because UndoMoved already ran ProcessChildren
                // on this node before parking it. It shares UnlockInfo so that unlocks gathered
                // here reach the final UnlockItems call.
                WalkInfo sameMergeLinkWalkInfo =
                    new WalkInfo(walkInfo.Flags, null);
                sameMergeLinkWalkInfo.UnlockInfo = walkInfo.UnlockInfo;
                sameMergeLinkWalkInfo.PendingMoves = null;
                sameMergeLinkWalkInfo.Flags = walkInfo.Flags & ~UndoCheckoutModifiers.Recurse;

                // The original path, when known, is what the notification shows instead of the
                // temporary GUID path.
                string displayPath;
                if (!walkInfo.PendingMoveOriginalPaths.TryGetValue(dstCmPath, out displayPath))
                    displayPath = null;

                UndoMoved(dstCmPath, mvDst, sameMergeLinkWalkInfo, displayPath, uncoTreeOperations);
            }
        }

        /// <summary>
        /// Resolves every parked temporary cm path to its node in the changes tree and asserts that
        /// each one exists and that the root has children.
        /// </summary>
        Queue GetPendingMovesChg(TreeChangedNode chgRoot, IList<string> pendingMoves)
        {
            Queue result = new Queue();

            CmAssert.AssertTrue(chgRoot.HasChildren);

            foreach (string pendingMvCmPath in pendingMoves)
            {
                TreeChangedNode pendingMvChgDst = GetPendingMoveDst(chgRoot, pendingMvCmPath);
                CmAssert.AssertIsNotNull(pendingMvChgDst);
                result.Enqueue(pendingMvChgDst);
            }

            return result;
        }

        TreeChangedNode GetPendingMoveDst(TreeChangedNode chgRoot, string pendingMvCmPath)
        {
            return GetChange(pendingMvCmPath, chgRoot);
        }

        /// <summary>
        /// A move can be undone only when the source's parent is still in place, meaning it has
        /// been neither moved away nor deleted.
        /// </summary>
        bool IsValidMove(TreeMovedNode mvDst)
        {
            TreeMovedNode mvSrc = mvDst.GetSource();
            TreeChangedNode srcParent = mvSrc.Parent;
            return !srcParent.MovedSrc && !srcParent.Deleted;
        }

        /// <summary>
        /// Undoes one requested path. The root is handled directly. Otherwise the parent change is
        /// found by name and every same-named child that is not a move source is undone in
        /// precedence order. Example: a deleted "a.txt" and a newly added "a.txt" are both
        /// returned; the comparator puts the deleted one last, so the added item is undone before
        /// the deleted one is restored.
        /// </summary>
        void UndoCheckout(string cmPath, WalkInfo walkInfo, IUncoTreeOperations uncoTreeOperations)
        {
            TreeChangedNode chgRoot = uncoTreeOperations.GetInternalChgRoot();

            if (chgRoot == null)
                return;

            if (cmPath == "/")
            {
                UndoChange(cmPath, chgRoot, walkInfo, uncoTreeOperations);
                return;
            }

            TreeChangedNode parentChg = GetChange(
                WorkspacePath.GetParentDirectory(cmPath),
                chgRoot);

            string name = WorkspacePath.GetItemName(cmPath);

            IList chgsToProcess = GetChildrenToProcess(parentChg, name);

            if (chgsToProcess == null)
                return;

            foreach (TreeChangedNode chg in chgsToProcess)
            {
                UndoChange(cmPath, chg, walkInfo, uncoTreeOperations);
            }
        }

        /// <summary>
        /// Restores a deleted item and its subtree from the server, then sends a single
        /// notification for the top path; WalkDeleted reports nothing for the children.
        /// </summary>
        void UndoDeleted(
            string cmPath,
            TreeChangedNode deleted,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            MountPoint mount = GetMountPointForDeleted(deleted);

            // On case-insensitive file systems the requested path may differ in case from the
            // deleted node's name, and the node's spelling is used.
            if (PathHelper.IsCaseInsensitiveFs())
                cmPath = FixCmPathCase(cmPath, deleted);

            // The server tree for the deleted item is fetched through mTreeProvider, which gets
            // HandleDeletedChangesets so it can apply the same substitution.
            TreeNode serverTree = mTreeProvider.GetDeletedTree(
                mount.RepSpec,
                deleted,
                cmPath,
                IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.HandleDeletedChangesets));

            IItemHandler itemHandler = mItemHandlerProvider.GetItemHandler(mount.RepSpec.Server);

            WalkDeleted(
                cmPath, deleted, serverTree,
                mount.Id, mount.RepSpec, itemHandler, walkInfo.Flags,
                uncoTreeOperations);

            string wkPath = GetWorkspacePath(cmPath);

            if (mProgressNotifier != null)
                mProgressNotifier.SetProgressElement(new ProgressEventArgs(wkPath));

            NotifyUndoChange(wkPath, null, walkInfo.Flags);
        }

        /// <summary>
        /// Replaces the last path segment with the deleted node's name when the two differ under
        /// ordinal comparison. Example: "/src/readme.TXT" with node name "README.txt" becomes
        /// "/src/README.txt".
        /// </summary>
        string FixCmPathCase(string cmPath, TreeChangedNode deleted)
        {
            if (WorkspacePath.GetItemName(cmPath) == deleted.Name)
                return cmPath;

            return WorkspacePath.CombineCmPath(
                WorkspacePath.GetParentDirectory(cmPath), deleted.Name);
        }

        /// <summary>
        /// Restores the node before its children so that a directory exists before anything is
        /// written into it. It then visits the server children and matches each to its change node
        /// by item id; serverTree or deleted may be null.
        /// </summary>
        void WalkDeleted(
            string cmPath,
            TreeChangedNode deleted,
            TreeNode serverTree,
            MountPointId mountId,
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            RestoreDeletedNode(
                cmPath, mountId, repSpec, deleted, serverTree,
                itemHandler, flags, uncoTreeOperations);

            if (serverTree != null && serverTree.HasChildren)
            {
                foreach (TreeNode serverChild in serverTree.Children)
                {
                    string childCmPath = WorkspacePath.CombineCmPath(cmPath, serverChild.Name);
                    TreeChangedNode childChg = GetChildByItemId(deleted, serverChild.ItemId);

                    // A child that was moved elsewhere is skipped here, because undoing its move
                    // brings it back.
                    if (childChg != null && childChg.MovedSrc)
                        continue;

                    if (!XlinkTreeNode.IsXlinkNode(serverChild))
                    {
                        WalkDeleted(
                            childCmPath, childChg, serverChild,
                            mountId, repSpec, itemHandler, flags,
                            uncoTreeOperations);
                        continue;
                    }

                    // An xlinked server child switches the mount id, repository spec and item
                    // handler for its whole subtree.
                    Xlink xlink = XlinkTreeNode.GetXlink(serverChild);

                    WalkDeleted(
                        childCmPath, childChg, serverChild,
                        MountPointId.BuildForXlink(xlink.GUID, mountId),
                        xlink.RepSpec,
                        mItemHandlerProvider.GetItemHandler(xlink.RepSpec.Server),
                        flags, uncoTreeOperations);
                }
            }

            if (deleted == null)
                return;

            // A second pass visits deleted change children with no server node. RestoreDeletedNode
            // rebuilds one of these only if it contains a moved-away item, and skips any path that
            // is already restored.
            if (deleted.HasChildren)
            {
                foreach (TreeChangedNode childChg in deleted.Children)
                {
                    if (!childChg.Deleted)
                        continue;

                    string childCmPath = WorkspacePath.CombineCmPath(cmPath, childChg.Name);

                    if (childChg.Xlinked)
                    {
                        WalkDeleted(
                            childCmPath, childChg, null,
                            MountPointId.BuildForXlink(childChg.Xlink.GUID, mountId),
                            childChg.Xlink.RepSpec,
                            mItemHandlerProvider.GetItemHandler(childChg.Xlink.RepSpec.Server),
                            flags, uncoTreeOperations);
                        continue;
                    }

                    WalkDeleted(
                        childCmPath, childChg, null,
                        mountId, repSpec, itemHandler, flags,
                        uncoTreeOperations);
                }
            }

            InvalidateRepositoryResolverIfIsXlink(deleted);

            // The node is marked undone only after its subtree has been restored.
            uncoTreeOperations.UndoChanged(deleted);
        }

        /// <summary>
        /// Without a server node, an item is rebuilt from its own change data only when its subtree
        /// contains a moved-away item, so that undoing that move has a parent to return to.
        /// Directories are created and their tree node updated here; files are handed to
        /// RestoreDeletedFile.
        /// </summary>
        void RestoreDeletedNode(
            string cmPath,
            MountPointId mountId,
            RepositorySpec repSpec,
            TreeChangedNode deleted,
            TreeNode serverNode,
            IItemHandler itemHandler,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (serverNode == null)
            {
                if (!ContainsMovedSource(deleted))
                    return;

                serverNode = new TreeNode(
                    deleted.Name, deleted.RevInfo, deleted.ItemFSProtection);

                if (deleted.Xlinked)
                    serverNode = new XlinkTreeNode(serverNode, deleted.ClientXLink);
            }

            if (IsAlreadyRestored(cmPath, uncoTreeOperations))
                return;

            string wkPath = GetWorkspacePath(cmPath);

            if (serverNode.RevInfo.Type == EnumRevisionType.enDirectory)
            {
                RestoreDirectory(wkPath, serverNode.ItemFSProtection, flags);
                UpdateDeletedWorkspaceRevision(repSpec, wkPath, deleted, serverNode);
                return;
            }

            RestoreDeletedFile(
                wkPath, itemHandler, mountId, repSpec,
                serverNode.RevInfo, serverNode.ItemFSProtection,
                deleted == null ? null : deleted.TransformedMountId,
                flags);
        }

        /// <summary>
        /// Breadth-first search of the subtree below deleted that returns true at the first
        /// moved-source descendant; the node itself is not checked. Null or childless input returns
        /// false.
        /// </summary>
        static bool ContainsMovedSource(TreeChangedNode deleted)
        {
            if (deleted == null || !deleted.HasChildren)
                return false;

            Queue<TreeChangedNode> nodesToProcess = new Queue<TreeChangedNode>();
            nodesToProcess.Enqueue(deleted);

            while (nodesToProcess.Count > 0)
            {
                TreeChangedNode node = nodesToProcess.Dequeue();
                foreach (TreeChangedNode child in node.Children)
                {
                    if (child.MovedSrc)
                        return true;

                    if (!child.HasChildren)
                        continue;

                    nodesToProcess.Enqueue(child);
                }
            }

            return false;
        }

        /// <summary>
        /// An item counts as restored once the workspace tree holds a node for its cm path.
        /// </summary>
        static bool IsAlreadyRestored(string cmPath, IUncoTreeOperations uncoTreeOperations)
        {
            return uncoTreeOperations.GetInternalWorkspaceNodeFromCmPath(cmPath) != null;
        }

        /// <summary>
        /// Picks the kind of tree node to write. A server xlink becomes an xlink node with a
        /// converted client xlink; failing that, an xlinked change node reuses its ClientXLink; a
        /// transformed node keeps its mount id; anything else becomes a standard node. No local
        /// info is stored.
        /// </summary>
        void UpdateDeletedWorkspaceRevision(
            RepositorySpec repSpec,
            string wkPath,
            TreeChangedNode deleted,
            TreeNode serverTree)
        {
            if (XlinkTreeNode.IsXlinkNode(serverTree))
            {
                ClientXlink xlink = XlinkResolver.Get()
                    .ConvertXlinkToClientXlink(((XlinkTreeNode)serverTree).Xlink, repSpec);

                mTreeHandler.UpdateNode(mWkInfo,
                    WorkspaceNodeBuilder.CreateXlinkNode(repSpec, serverTree.RevInfo, null, wkPath,
                        serverTree.ItemFSProtection, xlink));
                return;
            }

            if (deleted != null)
            {
                if (deleted.Xlinked)
                {
                    mTreeHandler.UpdateNode(mWkInfo,
                        WorkspaceNodeBuilder.CreateXlinkNode(repSpec, serverTree.RevInfo, null, wkPath,
                            serverTree.ItemFSProtection, deleted.ClientXLink));
                    return;
                }

                if (deleted.IsTransformed)
                {
                    mTreeHandler.UpdateNode(mWkInfo,
                        WorkspaceNodeBuilder.CreateTransformedNode(repSpec, serverTree.RevInfo, null, wkPath,
                            serverTree.ItemFSProtection, deleted.TransformedMountId));
                    return;
                }
            }

            mTreeHandler.UpdateNode(mWkInfo,
                WorkspaceNodeBuilder.CreateStandardNode(repSpec, serverTree.RevInfo, null, wkPath,
                    serverTree.ItemFSProtection));
        }

        /// <summary>
        /// Linear scan of the change node's direct children using Equals on the item id. Returns
        /// null when deleted is null, childless or has no match.
        /// </summary>
        TreeChangedNode GetChildByItemId(TreeChangedNode deleted, object itemId)
        {
            if (deleted == null || !deleted.HasChildren)
                return null;

            foreach (TreeChangedNode child in deleted.Children)
            {
                if (child.ItemId.Equals(itemId))
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Restores one deleted file. A deleted-changeset substitute replaces the revision, and a
        /// null substitute skips the file entirely, leaving both disk and tree alone. An
        /// incoming-change conflict head then overrides the revision if one exists.
        /// </summary>
        void RestoreDeletedFile(
            string path,
            IItemHandler itemHandler,
            MountPointId mountId,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            int fsProtection,
            MountPointId transformedMountId,
            UndoCheckoutModifiers flags)
        {
            if (IsDeletedChangesetRevision(mountId, repSpec, revInfo, flags))
            {
                revInfo = mDeletedChangeset.GetRevisionToDownload(
                    mountId, repSpec, revInfo.ItemId);

                if (revInfo == null)
                    return;
            }

            RevisionInfo incomingRevInfo;
            bool bIsFileConflicted = mIncomingChangesFileConflict
                .TryGetHeadRevisionForItem(mountId, revInfo.ItemId, out incomingRevInfo);

            if (bIsFileConflicted)
                revInfo = incomingRevInfo;

            // The file is missing. With KeepLocalChanges only the tree node is written, with local
            // info taken from the revision. Otherwise any directory in the way is marked private
            // and the download is queued.
            if (!mDiskHandler.FileExists(path))
            {
                if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
                {
                    mTreeHandler.UpdateNode(mWkInfo,
                        WorkspaceNodeBuilder.CreateNode(repSpec, revInfo,
                            BuildFileLocalInfoFromRevision(revInfo),
                            path, fsProtection, transformedMountId));
                    return;
                }

                if (mDiskHandler.DirectoryExists(path))
                    mDiskHandler.MarkAsPrivate(path);

                mDownloader.Download(
                    itemHandler, repSpec, revInfo,
                    mountId, transformedMountId,
                    fsProtection, path, false, bIsFileConflicted);
                return;
            }

            // A file already exists. If the preserver reports success, nothing more is done.
            // Otherwise KeepLocalChanges updates only the tree node, and without it the local file
            // is marked private and replaced by a queued download.
            if (UncoFilePreserver.TryPreservePrivateFileContent(
                mWkInfo, repSpec, path, revInfo,
                fsProtection, transformedMountId,
                mReadOnlySetter, mTreeHandler, mDiskHandler))
            {
                return;
            }

            if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
            {
                mTreeHandler.UpdateNode(mWkInfo,
                    WorkspaceNodeBuilder.CreateNode(repSpec, revInfo,
                        BuildFileLocalInfoFromRevision(revInfo),
                        path, fsProtection, transformedMountId));
                return;
            }

            mDiskHandler.MarkAsPrivate(path);

            mDownloader.Download(
                itemHandler, repSpec, revInfo,
                mountId, transformedMountId,
                fsProtection, path, false, bIsFileConflicted);
        }

        /// <summary>
        /// Local info is built from the revision's timestamp, size and hash, so the tree records
        /// the file as matching that revision without reading the disk.
        /// </summary>
        static FileLocalInfo BuildFileLocalInfoFromRevision(RevisionInfo revInfo)
        {
            return new FileLocalInfo(revInfo.UtcTimeStamp, revInfo.Size, revInfo.Hash);
        }

        /// <summary>
        /// All three conditions must hold: a handler exists, HandleDeletedChangesets is set, and
        /// the handler reports the revision's changeset as deleted.
        /// </summary>
        bool IsDeletedChangesetRevision(
            MountPointId mountId,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            UndoCheckoutModifiers flags)
        {
            return mDeletedChangeset != null
                && IsFlagEnabled(flags, UndoCheckoutModifiers.HandleDeletedChangesets)
                && mDeletedChangeset.IsDeletedChangeset(repSpec, revInfo.Changeset);
        }

        /// <summary>
        /// With KeepLocalChanges the disk is left alone. An existing directory only has its
        /// protection reapplied. A file in the way is marked private, then the directory is created
        /// and protected.
        /// </summary>
        void RestoreDirectory(string path, int fsProtection, UndoCheckoutModifiers flags)
        {
            if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
                return;

            if (mDiskHandler.DirectoryExists(path))
            {
                mDiskHandler.SetItemFsProtection(path, true, fsProtection, true);
                return;
            }

            if (mDiskHandler.FileExists(path))
                mDiskHandler.MarkAsPrivate(path);

            mDiskHandler.CreateDirectory(path);
            mDiskHandler.SetItemFsProtection(path, true, fsProtection, true);
        }

        /// <summary>
        /// Dispatches on status in a fixed order: deleted, then added. Unlock registration happens
        /// before the normal, copied and moved branches, so checked-out files in any of those get
        /// unlocked. A node matching none of these is only considered for unlock.
        /// </summary>
        void UndoChange(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (chg.Deleted)
            {
                UndoDeleted(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            if (chg.Added)
            {
                UndoAdded(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            if (IsUnlockNeeded(cmPath, chg, walkInfo))
                AddChgToUnlock(cmPath, chg, walkInfo);

            if (chg.Normal)
            {
                UndoCheckout(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            if (chg.Copied)
            {
                UndoCopied(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            if (chg.MovedDst)
                UndoMoved(cmPath, chg, walkInfo, null, uncoTreeOperations);
        }

        /// <summary>
        /// Children are undone first (when Recurse is set). For a directory, pending downloads are
        /// then flushed so files queued under the destination path are written before the directory
        /// moves back.
        /// </summary>
        void UndoMoved(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            string displayPath,
            IUncoTreeOperations uncoTreeOperations)
        {
            ProcessChildren(chg, cmPath, walkInfo, uncoTreeOperations);

            if (chg.IsDirectory())
                mDownloader.DownloadPending();

            TreeMovedNode mvSrc = ((TreeMovedNode)chg).GetSource();

            CmAssert.AssertIsNotNull(mvSrc);

            string wkPath = GetWorkspacePath(cmPath);

            // If the source slot is unavailable, the item is parked at a temporary path for
            // SolvePendingMoves to retry.
            if (!IsSourceAvailable(mvSrc))
            {
                LeftMoveAsPending(wkPath, chg, walkInfo);
                return;
            }

            string srcPath = GetNodeWorkspacePath(mvSrc);

            UndoMoveOnDisk(cmPath, chg, wkPath, srcPath, walkInfo.Flags);

            DoUndoChangeWithDisplayPath(wkPath, chg, walkInfo.Flags, displayPath, uncoTreeOperations);
        }

        /// <summary>
        /// Moves the item back on disk unless KeepLocalChanges is set, choosing the directory or
        /// file routine from the revision type.
        /// </summary>
        void UndoMoveOnDisk(
            string cmPath,
            TreeChangedNode chg,
            string dstPath,
            string srcPath,
            UndoCheckoutModifiers flags)
        {
            if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
                return;

            if (chg.RevInfo.Type == EnumRevisionType.enDirectory)
            {
                UndoDirMoveOnDisk(dstPath, srcPath);
                return;
            }

            UndoFileMoveOnDisk(cmPath, chg, dstPath, srcPath, flags);
        }

        /// <summary>
        /// A symlink at the destination counts as present. When the paths differ, whatever occupies
        /// the source is marked private and the file is moved back.
        /// </summary>
        void UndoFileMoveOnDisk(
            string cmPath,
            TreeChangedNode chg,
            string dstPath,
            string srcPath,
            UndoCheckoutModifiers flags)
        {
            bool bIsDstPathOnDisk = mDiskHandler.FileExists(dstPath) || Platform.IsSymlink(dstPath);

            if (!srcPath.Equals(dstPath))
            {
                if (mDiskHandler.FileExists(srcPath) || mDiskHandler.DirectoryExists(srcPath))
                    mDiskHandler.MarkAsPrivate(srcPath);

                if (bIsDstPathOnDisk)
                    MoveOnDisk(dstPath, srcPath);
            }

            RevisionInfo revToDownload = GetRevisionToDownloadForMoved(chg);
            int itemFsProtectionToRestore = GetItemFsProtectionToRestore(chg);

            // A download is needed when nothing was at the destination, when the item was
            // replaced, or when the revision to restore differs from the current one. Example: a
            // replaced node restores ReplacedRevInfo, whose id differs from RevInfo.Id.
            if (!bIsDstPathOnDisk
                || chg.Replaced
                || revToDownload.Id != chg.RevInfo.Id)
            {
                DownloadFileRevision(cmPath,
                    GetMountPoint(cmPath).Mount,
                    revToDownload, itemFsProtectionToRestore,
                    chg.TransformedMountId,
                    srcPath, bIsDstPathOnDisk, flags);

                return;
            }

            // An unchanged, not checked-out file that was moved back needs no content work. A
            // checked-out one keeps its content only if the preserver succeeds; otherwise it is
            // downloaded over.
            if (!chg.CheckedOut)
                return;

            if (UncoFilePreserver.TryPreserveCoSameDataContent(
                mWkInfo, srcPath, revToDownload, itemFsProtectionToRestore,
                mReadOnlySetter, mTreeHandler, mDiskHandler))
            {
                return;
            }

            DownloadFileRevision(cmPath,
                GetMountPoint(cmPath).Mount,
                revToDownload, itemFsProtectionToRestore,
                chg.TransformedMountId,
                srcPath, true, flags);
        }

        /// <summary>
        /// When the source directory exists and equals the destination, nothing moves. Otherwise
        /// any directory or file at the source is marked private, then the destination directory is
        /// moved to the source, or an empty directory is created there if the destination is gone.
        /// </summary>
        void UndoDirMoveOnDisk(string dstPath, string srcPath)
        {
            bool bIsSrcPathInDisk = mDiskHandler.DirectoryExists(srcPath);

            if (bIsSrcPathInDisk)
            {
                if (srcPath.Equals(dstPath))
                {
                    // no need to move on disk
                    return;
                }

                mDiskHandler.MarkAsPrivate(srcPath);
            }


            if (!bIsSrcPathInDisk
                && mDiskHandler.FileExists(srcPath))
            {
                mDiskHandler.MarkAsPrivate(srcPath);
            }


            if (mDiskHandler.DirectoryExists(dstPath))
                MoveOnDisk(dstPath, srcPath);
            else
                mDiskHandler.CreateDirectory(srcPath);
        }

        /// <summary>
        /// A replaced destination restores its replaced revision; otherwise the source node's
        /// revision is used.
        /// </summary>
        RevisionInfo GetRevisionToDownloadForMoved(TreeChangedNode dstNode)
        {
            if (dstNode.Replaced)
                return dstNode.ReplacedRevInfo;

            return ((TreeMovedNode)dstNode).GetSource().RevInfo;
        }

        /// <summary>
        /// Parks the moved item under a new GUID name at the root of its mount so the name cannot
        /// clash and the item stays in the same mount. It records the temporary cm path and the
        /// original path, and moves the disk item there too unless KeepLocalChanges is set or
        /// nothing of the matching type exists.
        /// </summary>
        void LeftMoveAsPending(
            string dstPath,
            TreeChangedNode chg,
            WalkInfo walkInfo)
        {
            string pendingTempWkPath = WorkspacePath.ConcatWorkspacePath(
                GetRepositoryRootPath(dstPath), Guid.NewGuid().ToString());

            mOpHandler.OpMove(
                dstPath, pendingTempWkPath,
                OpMoveOptions.SkipUnderModifiableXlinkCheck);

            string pendingTempCmPath = WorkspacePath.ClientToCM(
                pendingTempWkPath, mWkInfo.ClientPath);

            walkInfo.PendingMoves.Add(pendingTempCmPath);

            walkInfo.PendingMoveOriginalPaths[pendingTempCmPath] = dstPath;

            if (IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.KeepLocalChanges))
                return;

            bool existsOnDisk = chg.RevInfo.Type == EnumRevisionType.enDirectory ?
                mDiskHandler.DirectoryExists(dstPath) :
                mDiskHandler.FileExists(dstPath);

            if (!existsOnDisk)
                return;

            MoveOnDisk(dstPath, pendingTempWkPath);
        }

        /// <summary>
        /// Resolved through the tree handler from the workspace path given.
        /// </summary>
        string GetRepositoryRootPath(string path)
        {
            return mTreeHandler.GetMountPointRootPathFromPath(
                mWkInfo, path);
        }

        /// <summary>
        /// The source slot is unavailable when the source parent is deleted or another live child,
        /// neither moved away nor deleted, has the same name. Example: "a.txt" moved to "b.txt" and
        /// then a new "a.txt" added makes the slot unavailable.
        /// </summary>
        bool IsSourceAvailable(TreeMovedNode srcChg)
        {
            TreeChangedNode srcParent = srcChg.Parent;

            if (srcParent.Deleted)
                return false;

            foreach (TreeChangedNode chg in srcParent.Children)
            {
                if (chg.MovedSrc
                    || chg.Deleted)
                    continue;

                if (PathHelper.IsSameName(chg.Name, srcChg.Name))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Children are processed first, then the disk, then the tree. A normal, not checked-out
        /// node whose children were processed only contained changes, so it gets no tree update or
        /// notification of its own.
        /// </summary>
        void UndoCheckout(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            bool bChildrenProcessed = ProcessChildren(chg, cmPath, walkInfo, uncoTreeOperations);

            string wkPath = GetWorkspacePath(cmPath);

            UndoCheckoutOnDisk(cmPath, chg, wkPath, walkInfo.Flags);

            if (bChildrenProcessed
                && chg.Normal
                && !chg.CheckedOut)
                return;

            DoUndoChange(wkPath, chg, walkInfo.Flags, uncoTreeOperations);
        }

        /// <summary>
        /// Undoing an addition never deletes from disk here; only DoUndoChange runs. A subtree made
        /// entirely of added nodes is handled with one call on its top node; otherwise children are
        /// processed first when Recurse is set.
        /// </summary>
        void UndoAdded(
            string cmPath,
            TreeChangedNode added,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            string wkPath = GetWorkspacePath(cmPath);

            if (!added.HasChildren || IsAddedStructure(added))
            {
                DoUndoChange(wkPath, added, walkInfo.Flags, uncoTreeOperations);
                return;
            }

            ProcessChildren(added, cmPath, walkInfo, uncoTreeOperations);
            DoUndoChange(wkPath, added, walkInfo.Flags, uncoTreeOperations);
        }

        /// <summary>
        /// True when the node and every descendant are added. A non-added node anywhere makes it
        /// false.
        /// </summary>
        bool IsAddedStructure(TreeChangedNode chg)
        {
            if (!chg.Added)
                return false;

            if (!chg.HasChildren)
                return true;

            foreach (TreeChangedNode child in chg.Children)
            {
                if (!IsAddedStructure(child))
                    return false;
            }

            return true;
        }

        void UndoCopied(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (chg.IsDirectory())
            {
                UndoCopiedDirectory(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            UndoCopiedFile(cmPath, chg, walkInfo, uncoTreeOperations);
        }

        /// <summary>
        /// A copy that replaced nothing is deleted from disk (unless KeepLocalChanges) and undone.
        /// For a replacing copy, the replaced revision's data is read up front and the copy node is
        /// undone before the replaced file is downloaded or recorded.
        /// </summary>
        void UndoCopiedFile(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            string wkPath = GetWorkspacePath(cmPath);

            if (!chg.Replaced)
            {
                if (!IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.KeepLocalChanges))
                    mDiskHandler.DeleteFile(wkPath);

                DoUndoChange(wkPath, chg, walkInfo.Flags, uncoTreeOperations);
                return;
            }

            MountPoint mount = GetMountPoint(cmPath).Mount;
            RevisionInfo replacedRevInfo = chg.ReplacedRevInfo;
            int replacedFsProtection = GetItemFsProtectionToRestore(chg);
            MountPointId transformedMountId = chg.TransformedMountId;

            DoUndoChange(wkPath, chg, walkInfo.Flags, uncoTreeOperations);

            if (!IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.KeepLocalChanges))
            {
                DownloadFileRevision(
                    cmPath,
                    mount,
                    replacedRevInfo,
                    replacedFsProtection,
                    transformedMountId,
                    wkPath,
                    mDiskHandler.FileExists(wkPath),
                    walkInfo.Flags);

                return;
            }

            // With KeepLocalChanges the local content is kept, either by the preserver or by
            // writing a tree node for the replaced revision with local info taken from that
            // revision.
            if (UncoFilePreserver.TryPreservePrivateFileContent(
                mWkInfo, mount.RepSpec, wkPath, replacedRevInfo,
                replacedFsProtection, transformedMountId,
                mReadOnlySetter, mTreeHandler, mDiskHandler))
            {
                return;
            }

            mTreeHandler.UpdateNode(mWkInfo,
                WorkspaceNodeBuilder.CreateNode(mount.RepSpec, replacedRevInfo,
                    BuildFileLocalInfoFromRevision(replacedRevInfo),
                    wkPath, replacedFsProtection, transformedMountId));
        }

        /// <summary>
        /// When the copy replaced a directory, queued downloads are flushed first, the copied
        /// structure is undone, and the replaced directory tree is then restored from the server.
        /// </summary>
        void UndoCopiedDirectory(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            RevisionInfo replacedRevInfo = chg.ReplacedRevInfo;

            if (replacedRevInfo != null)
            {
                mDownloader.DownloadPending();
            }

            UndoCopiedStructure(cmPath, chg, walkInfo, uncoTreeOperations);

            if (replacedRevInfo == null)
                return;

            RestoreReplacedStructure(cmPath,
                replacedRevInfo, GetItemFsProtectionToRestore(chg),
                walkInfo, uncoTreeOperations);
        }

        /// <summary>
        /// For directories, only existence and protection are restored. Files that are not checked
        /// out need nothing. A missing checked-out file is downloaded unless KeepLocalChanges is
        /// set. An existing one keeps its content when the preserver succeeds; otherwise it is
        /// downloaded over, again unless KeepLocalChanges is set.
        /// </summary>
        void UndoCheckoutOnDisk(
            string cmPath,
            TreeChangedNode chg,
            string path,
            UndoCheckoutModifiers flags)
        {
            int replacedFsProtection = GetItemFsProtectionToRestore(chg);

            if (chg.RevInfo.Type == EnumRevisionType.enDirectory)
            {
                RestoreDirectory(path, replacedFsProtection, flags);
                return;
            }

            if (!chg.CheckedOut)
                return;

            if (!mDiskHandler.FileExists(path))
            {
                if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
                    return;

                DownloadFileRevision(
                    cmPath,
                    GetMountPoint(cmPath).Mount,
                    chg.RevInfo, replacedFsProtection,
                    chg.TransformedMountId,
                    path, false, flags);
                return;
            }

            if (UncoFilePreserver.TryPreserveCoSameDataContent(
                mWkInfo, path,
                chg.RevInfo, replacedFsProtection, mReadOnlySetter,
                mTreeHandler, mDiskHandler))
            {
                return;
            }

            if (IsFlagEnabled(flags, UndoCheckoutModifiers.KeepLocalChanges))
                return;

            DownloadFileRevision(
                cmPath,
                GetMountPoint(cmPath).Mount,
                chg.RevInfo, replacedFsProtection,
                chg.TransformedMountId,
                path, true, flags);
        }

        /// <summary>
        /// Queues a download of one revision. When a deleted-changeset revision has no substitute,
        /// the local file (if present) is deleted and its path recorded for UnloadItems instead of
        /// downloading anything.
        /// </summary>
        void DownloadFileRevision(
            string cmPath,
            MountPoint mount,
            RevisionInfo revInfo,
            int fsProtection,
            MountPointId transformedMountId,
            string path,
            bool bIsOnDisk,
            UndoCheckoutModifiers flags)
        {
            if (IsDeletedChangesetRevision(mount.Id, mount.RepSpec, revInfo, flags))
            {
                revInfo = mDeletedChangeset.GetRevisionToDownload(
                    mount.Id, mount.RepSpec, revInfo.ItemId);

                if (revInfo == null)
                {
                    if (bIsOnDisk)
                        mDiskHandler.DeleteFile(path);

                    mMissingRevisionsPathsToUnloadFromWk.Add(path);
                    return;
                }
            }

            // An incoming-change conflict head takes precedence, and the conflict flag is passed
            // to the downloader.
            RevisionInfo incomingRevInfo;
            bool bIsFileConflicted = mIncomingChangesFileConflict
                .TryGetHeadRevisionForItem(mount.Id, revInfo.ItemId, out incomingRevInfo);

            if (bIsFileConflicted)
                revInfo = incomingRevInfo;

            IItemHandler itemHandler = mItemHandlerProvider.GetItemHandler(mount.RepSpec.Server);

            mDownloader.Download(
                itemHandler, mount.RepSpec, revInfo,
                mount.Id, transformedMountId,
                fsProtection, path, bIsOnDisk, bIsFileConflicted);
        }

        /// <summary>
        /// Shared final step for each undone node: reset the mount resolver for xlinks, report
        /// progress, compute the move source path before UndoChanged runs, undo in the tree, and
        /// notify using displayPath when one is given.
        /// </summary>
        void DoUndoChangeWithDisplayPath(
            string path, 
            TreeChangedNode chg,
            UndoCheckoutModifiers flags,
            string displayPath,
            IUncoTreeOperations uncoTreeOperations)
        {
            // Undoing an xlink can change which mount a path belongs to, so the cached resolver is
            // dropped and rebuilt on the next GetMountPoint.
            InvalidateRepositoryResolverIfIsXlink(chg);

            if (mProgressNotifier != null)
                mProgressNotifier.SetProgressElement(new ProgressEventArgs(path));

            string srcPath = null;

            if (chg.Status == TreeNodeStatus.MovedDst)
                srcPath = ((TreeMovedNode)chg).GetSource().GetClientPath(mWkInfo.ClientPath);

            uncoTreeOperations.UndoChanged(chg);

            NotifyUndoChange(
                displayPath != null ? displayPath : path,
                srcPath,
                flags);
        }

        void DoUndoChange(
            string path,
            TreeChangedNode chg,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            DoUndoChangeWithDisplayPath(path, chg, flags, null, uncoTreeOperations);
        }

        /// <summary>
        /// Rebuilds a replaced directory from the server tree of its replaced revision, relative to
        /// its mount. GameUI workspaces are asserted against, and a null server tree restores
        /// nothing.
        /// </summary>
        void RestoreReplacedStructure(
            string cmPath,
            RevisionInfo replacedRevInfo,
            int replacedFsProtection,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            MountPointWithPath mount = GetMountPoint(cmPath);

            IItemHandler itemHandler = mItemHandlerProvider.GetItemHandler(mount.RepSpec.Server);

            string wkPath = GetWorkspacePath(cmPath);

            CmAssert.AssertFalse(mTreeHandler.IsGameUIWorkspace(mWkInfo),
                "Directories cannot be restored from gluon workspaces");

            TreeNode replacedServerTree = mTreeProvider.GetDirectoryServerTree(
                    mount.RepSpec,
                    replacedRevInfo,
                    replacedFsProtection,
                    mount.GetRelativeCmPath(cmPath),
                    IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.HandleDeletedChangesets));

            if (replacedServerTree == null)
                return;

            RestoreStructure(
                wkPath,
                replacedServerTree, mount.Id, mount.RepSpec, itemHandler, walkInfo.Flags,
                uncoTreeOperations);
        }

        void UndoCopiedStructure(
            string cmPath,
            TreeChangedNode chg,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            // A moved node inside a copied structure is sent back through the normal dispatch
            // instead.
            if (chg.Moved)
            {
                UndoChange(cmPath, chg, walkInfo, uncoTreeOperations);
                return;
            }

            // if we don't let metaskeleton to delete first the children, then 
            // CopyCreatedDirectory will delete the entire structure: copied 
            // children and topdir, and undo-checkout of children won't be able
            // to continue and it will raise "different item type" error.
            if (IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.Recurse)
                && chg.HasChildren)
            {
                // The loop runs over a copy of the children, so it does not depend on the parent's
                // list while children are undone.
                List<TreeNode> childrenToUndo = chg.GetChildrenCopy();

                foreach (TreeChangedNode childChg in childrenToUndo)
                {
                    UndoCopiedStructure(
                        WorkspacePath.CombineCmPath(cmPath, childChg.Name), 
                        childChg, walkInfo, uncoTreeOperations);
                }
            }

            string wkPath = GetWorkspacePath(cmPath);

            if ((chg.Normal || chg.Copied)
                && !IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.KeepLocalChanges))
            { 
                // the 'if' checks we are not deleting an item that the user modified
                if (chg.RevInfo.Type == EnumRevisionType.enDirectory)
                    mDiskHandler.DeleteDirectoryIfEmtpy(wkPath);
                else
                    mDiskHandler.DeleteFile(wkPath);
            }

            if (IsUnlockNeeded(cmPath, chg, walkInfo))
                AddChgToUnlock(cmPath, chg, walkInfo);

            // the node update to shelved workspace can't check the 
            // directory, so change to shelved later is safer
            DoUndoChange(wkPath, chg, walkInfo.Flags, uncoTreeOperations);
        }

        /// <summary>
        /// Recursively recreates a server tree at a workspace path. Files go through
        /// RestoreDeletedFile with no transformed mount. Directories are created, recorded as xlink
        /// or standard nodes, and their children follow; an xlink switches the mount id and
        /// repository spec for everything below it.
        /// </summary>
        void RestoreStructure(
            string path,
            TreeNode serverNode,
            MountPointId mountId,
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            UndoCheckoutModifiers flags,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (serverNode.RevInfo.Type != EnumRevisionType.enDirectory)
            {
                RestoreDeletedFile(path, itemHandler, mountId, repSpec,
                    serverNode.RevInfo, serverNode.ItemFSProtection,
                    null, flags);
                return;
            }

            RestoreDirectory(path, serverNode.ItemFSProtection, flags);

            if (XlinkTreeNode.IsXlinkNode(serverNode))
            {
                ClientXlink xlink = XlinkResolver.Get()
                    .ConvertXlinkToClientXlink(((XlinkTreeNode)serverNode).Xlink, repSpec);

                mountId = MountPointId.BuildForXlink(xlink.GUID, mountId);
                repSpec = xlink.RepSpec;

                mTreeHandler.UpdateNode(mWkInfo,
                    WorkspaceNodeBuilder.CreateXlinkNode(repSpec, serverNode.RevInfo, null, path,
                        serverNode.ItemFSProtection, xlink));
            }
            else
            {
                mTreeHandler.UpdateNode(mWkInfo,
                    WorkspaceNodeBuilder.CreateStandardNode(repSpec, serverNode.RevInfo, null, path,
                        serverNode.ItemFSProtection));
            }

            if (!serverNode.HasChildren)
                return;

            foreach (TreeNode child in serverNode.Children)
            {
                RestoreStructure(
                    System.IO.Path.Combine(path, child.Name),
                    child, mountId, repSpec, itemHandler, flags, uncoTreeOperations);
            }
        }

        /// <summary>
        /// Adds one workspace path and its revision to the unlock group of the mount owning cmPath,
        /// creating the group on first use.
        /// </summary>
        void AddChgToUnlock(string cmPath, TreeChangedNode chg, WalkInfo walkInfo)
        {
            MountPointWithPath mount = GetMountPoint(cmPath);

            MountUnlockInfo mountUnlockInfo;
            if (!walkInfo.UnlockInfo.TryGetValue(mount, out mountUnlockInfo))
            {
                mountUnlockInfo = new MountUnlockInfo(mount);
                walkInfo.UnlockInfo.Add(mount, mountUnlockInfo);
            }

            mountUnlockInfo.Paths.Add(WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar));

            mountUnlockInfo.RevInfos.Add(chg.RevInfo);
        }

        /// <summary>
        /// Only checked-out, non-added files outside the skipped-lock list are unlocked;
        /// directories never are.
        /// </summary>
        static bool IsUnlockNeeded(string cmPath, TreeChangedNode chg, WalkInfo walkInfo)
        {
            return chg.CheckedOut
                && !chg.Added
                && !chg.IsDirectory()
                && !PathHelper.Contains(walkInfo.SkippedLockCmPaths, cmPath);
        }

        /// <summary>
        /// Returns true only when Recurse is set and at least one child qualified. UndoCheckout
        /// relies on a true result to tell that a node acted only as a container.
        /// </summary>
        bool ProcessChildren(
            TreeChangedNode parentChg,
            string parentCmPath,
            WalkInfo walkInfo,
            IUncoTreeOperations uncoTreeOperations)
        {
            if (!IsFlagEnabled(walkInfo.Flags, UndoCheckoutModifiers.Recurse))
                return false;

            IList chgsToProcess = GetChildrenToProcess(parentChg);

            if (chgsToProcess == null)
                return false;

            foreach (TreeChangedNode chg in chgsToProcess)
            {
                UndoChange(
                    WorkspacePath.CombineCmPath(parentCmPath, chg.Name),
                    chg, walkInfo, uncoTreeOperations);
            }

            return true;
        }

        /// <summary>
        /// Move sources are skipped because they are handled from their destinations. Normal
        /// directories with nothing relevant below them are skipped too. The rest are sorted by
        /// precedence, and an empty result is returned as null.
        /// </summary>
        static List<TreeChangedNode> GetChildrenToProcess(TreeChangedNode parentChg)
        {
            if (!parentChg.HasChildren)
                return null;

            List<TreeChangedNode> chgsToUndo = new List<TreeChangedNode>();

            foreach (TreeChangedNode child in parentChg.Children)
            {
                if (child.MovedSrc)
                    continue;

                if (child.Normal && child.IsDirectory() && !ContainsRelevantChanges(child))
                    continue;

                chgsToUndo.Add(child);
            }

            if (chgsToUndo.Count == 0)
                return null;

            if (chgsToUndo.Count > 1)
                chgsToUndo.Sort(new TreeChangedNodeUncoPrecedenceComparer());

            return chgsToUndo;
        }

        /// <summary>
        /// A childless node counts as relevant. Searching breadth-first, any child that is not
        /// normal, not a directory, or childless makes the result true. Example: a normal directory
        /// whose only child is a move source finds nothing and returns false, so
        /// GetChildrenToProcess skips it.
        /// </summary>
        static bool ContainsRelevantChanges(TreeChangedNode chg)
        {
            if (!chg.HasChildren)
                return true;

            Queue<TreeChangedNode> nodesToProcess = new Queue<TreeChangedNode>();
            nodesToProcess.Enqueue(chg);

            while (nodesToProcess.Count > 0)
            {
                TreeChangedNode node = nodesToProcess.Dequeue();
                foreach (TreeChangedNode child in node.Children)
                {
                    if (child.MovedSrc)
                        continue;

                    if (!child.Normal)
                        return true;

                    if (!child.IsDirectory())
                        return true;

                    if (!child.HasChildren)
                        return true;

                    nodesToProcess.Enqueue(child);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns every same-named child that is not a move source, without the relevance filter,
        /// because this path was requested explicitly.
        /// </summary>
        static List<TreeChangedNode> GetChildrenToProcess(
            TreeChangedNode parentChg, string name)
        {
            if (parentChg == null || !parentChg.HasChildren)
                return null;

            List<TreeChangedNode> chgsToUndo = new List<TreeChangedNode>();

            foreach (TreeChangedNode child in parentChg.Children)
            {
                if (!PathHelper.IsSameName(child.Name, name))
                    continue;

                if (child.MovedSrc)
                    continue;

                chgsToUndo.Add(child);
            }

            if (chgsToUndo.Count == 0)
                return null;

            if (chgsToUndo.Count > 1)
                chgsToUndo.Sort(new TreeChangedNodeUncoPrecedenceComparer());

            return chgsToUndo;
        }

        #endregion

        #region CheckDependencies

        /// <summary>
        /// Rejects a path set that would undo one side of a related pair of changes without the
        /// other. Deleted items need the moves out of them undone, moved destinations need their
        /// source's deleted ancestors and name conflicts undone, and added, copied or edited-xlink
        /// containers need their content undone. Any of these throws CmClientException.
        /// </summary>
        public void CheckDependencies(
            IList<string> uncoCmPaths,
            TreeChangedNode chgRoot,
            UndoCheckoutModifiers flags)
        {
            bool bIsRecursiveCheckout = IsFlagEnabled(flags, UndoCheckoutModifiers.Recurse);

            foreach (string cmPath in uncoCmPaths)
            {
                // A recursive request for the root includes everything, so no check is needed; a
                // non-recursive root request is skipped.
                if (cmPath == "/")
                {
                    if (bIsRecursiveCheckout)
                        return;
                    continue;
                }

                TreeChangedNode parent = GetChange(
                    WorkspacePath.GetParentDirectory(cmPath), chgRoot);

                if (parent == null || !parent.HasChildren)
                {
                    continue;
                }

                string name = WorkspacePath.GetItemName(cmPath);

                foreach (TreeChangedNode child in parent.Children)
                {
                    if (!PathHelper.IsSameName(child.Name, name))
                        continue;

                    if (child.Deleted)
                    {
                        CheckMovesInside(child, uncoCmPaths, flags);
                    }

                    if (child.MovedDst)
                    {
                        CheckMoveSource(child, uncoCmPaths, flags);
                    }

                    if (NeedCheckContentDependencies(child))
                    {
                        CheckContentDepencies(child, uncoCmPaths, flags);
                    }
                }
            }
        }

        /// <summary>
        /// Only nodes with children can have content dependencies, and only added, copied or
        /// edited-xlink nodes do.
        /// </summary>
        bool NeedCheckContentDependencies(TreeChangedNode change)
        {
            if (!change.HasChildren)
                return false;

            if (change.Added)
                return true;

            if (change.Copied)
                return true;

            return mXlinkEditionChecker.IsXlinkEdited(change);
        }

        /// <summary>
        /// Throws the content error naming the container when some changed content below it is not
        /// in the undo set.
        /// </summary>
        void CheckContentDepencies(
            TreeChangedNode change,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            if (IsContentUnco(change, uncoCmPaths, flags))
                return;

            throw new CmClientException(
                    "CONTENT_MUST_BE_UNDO_CHECKEDOUT",
                    GetNodeWorkspacePath(change));
        }

        /// <summary>
        /// With Recurse, every descendant is already included. Otherwise each descendant's subtree
        /// is checked first, then the descendant itself must be listed exactly if it needs undoing;
        /// move sources are skipped.
        /// </summary>
        bool IsContentUnco(
            TreeChangedNode change,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            if (IsFlagEnabled(flags, UndoCheckoutModifiers.Recurse)
                || !change.HasChildren)
                return true;

            foreach (TreeChangedNode child in change.Children)
            {
                if (child.MovedSrc)
                    continue;

                if (!IsContentUnco(child, uncoCmPaths, flags))
                {
                    return false;
                }

                if (!NeedUncoChange(child))
                    continue;

                string childCmPath = GetNodeCmPath(child);

                if (IsUncoPath(childCmPath, uncoCmPaths, flags))
                    continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-normal nodes always need undo and normal not-checked-out ones never do. Checked-out
        /// nodes need it when their protection was replaced, when they are edited xlinks, or
        /// otherwise only when they have no children.
        /// </summary>
        bool NeedUncoChange(TreeChangedNode chg)
        {
            if (!chg.Normal)
                return true;

            if (!chg.CheckedOut)
                return false;

            if (chg.IsReplacedFsProtection)
                return true;

            if (chg.Xlinked)
                return mXlinkEditionChecker.IsXlinkEdited(chg);

            return !chg.HasChildren;
        }

        /// <summary>
        /// Breadth-first search of a deleted node's subtree for moved-away items, without
        /// descending into those items. Each one's destination must be in the undo set or the error
        /// names both paths; a missing destination is ignored.
        /// </summary>
        void CheckMovesInside(
            TreeChangedNode node,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            if (!node.HasChildren)
                return;

            Queue mvNodesToProcess = new Queue();

            mvNodesToProcess.Enqueue(node);

            while (mvNodesToProcess.Count > 0)
            {
                TreeChangedNode mvNode = mvNodesToProcess.Dequeue() as TreeChangedNode;

                if (!mvNode.MovedSrc)
                {
                    if (!mvNode.HasChildren)
                        continue;

                    foreach (TreeChangedNode child in mvNode.Children)
                    {
                        mvNodesToProcess.Enqueue(child);
                    }

                    continue;
                }

                TreeChangedNode mvDestNode = ((TreeMovedNode)mvNode).GetDestination();

                if (mvDestNode == null)
                {
                    continue;
                }

                string dstCmPath = GetNodeCmPath(mvDestNode);

                if (IsUncoPath(dstCmPath, uncoCmPaths, flags))
                    continue;

                throw new CmClientException(
                     "ITEM_MUST_BE_UNDO_CHECKEDOUT",
                     GetNodeWorkspacePath(node),
                     GetWorkspacePath(dstCmPath));
            }
        }

        /// <summary>
        /// The source's deleted ancestors are checked before the name conflict at the source
        /// location.
        /// </summary>
        void CheckMoveSource(
            TreeChangedNode node,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            TreeMovedNode srcNode = ((TreeMovedNode)node).GetSource();

            TreeChangedNode srcParent = srcNode.Parent;

            CheckDeleteParents(node, srcParent, uncoCmPaths, flags);

            CheckValidSrcName(node, srcParent, srcNode.Name, uncoCmPaths, flags);
        }

        /// <summary>
        /// Finds the first live child of the source parent holding the source name. That item must
        /// also be undone, or the move would have nowhere to return to.
        /// </summary>
        void CheckValidSrcName(
            TreeChangedNode dstNode,
            TreeChangedNode srcParent,
            string srcName,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            TreeChangedNode conflictedNode = null;
            foreach (TreeChangedNode child in srcParent.Children)
            {
                if (child.Deleted
                    || child.MovedSrc)
                    continue;

                if (!PathHelper.IsSameName(child.Name, srcName))
                    continue;

                conflictedNode = child;
                break;
            }

            if (conflictedNode == null)
                return;

            string childCmPath = GetNodeCmPath(conflictedNode);

            if (IsUncoPath(childCmPath, uncoCmPaths, flags))
                return;

            throw new CmClientException(
                     "ITEM_MUST_BE_UNDO_CHECKEDOUT",
                     GetNodeWorkspacePath(dstNode),
                     GetWorkspacePath(childCmPath));
        }

        /// <summary>
        /// Climbs from the source parent while nodes are deleted and keeps the outermost one.
        /// Example: with /a and /a/b deleted and / intact, /a must be in the undo set.
        /// </summary>
        void CheckDeleteParents(
            TreeChangedNode dstNode,
            TreeChangedNode srcParent,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            TreeChangedNode curr = srcParent;

            TreeChangedNode deleted = null;
            while (curr != null)
            {
                if (!curr.Deleted)
                    break;

                deleted = curr;

                curr = curr.Parent;
            }

            if (deleted == null)
                return;

            string deletedCmPath = GetNodeCmPath(deleted);

            if (IsUncoPath(deletedCmPath, uncoCmPaths, flags))
                return;

            throw new CmClientException(
                     "ITEM_MUST_BE_UNDO_CHECKEDOUT",
                     GetNodeWorkspacePath(dstNode),
                     GetWorkspacePath(deletedCmPath));
        }

        /// <summary>
        /// With Recurse a path is covered by any listed ancestor according to IsContainedOn;
        /// without it only an equal clean path matches. Example: "/a/b/c" is covered by "/a" only
        /// with Recurse.
        /// </summary>
        bool IsUncoPath(
            string cmPath,
            IList<string> uncoCmPaths,
            UndoCheckoutModifiers flags)
        {
            bool bIsRecusrive = IsFlagEnabled(flags, UndoCheckoutModifiers.Recurse);

            foreach (string uncoCmPath in uncoCmPaths)
            {
                if (bIsRecusrive)
                {
                    if (PathHelper.IsContainedOn(cmPath, uncoCmPath))
                        return true;
                    continue;
                }

                if (PathHelper.IsSameCleanPath(cmPath, uncoCmPath))
                    return true;
            }

            return false;
        }

        #endregion

        #region Common

        /// <summary>
        /// A deleted node's path may no longer resolve, so the loop climbs to the first non-deleted
        /// ancestor, resolves its mount, and re-applies the xlinks crossed on the way. Example:
        /// deleted /x/y/f with /x and /x/y both xlinks pushes y's xlink then x's; popping applies
        /// x's first, then y's.
        /// </summary>
        MountPoint GetMountPointForDeleted(TreeChangedNode deleted)
        {
            Stack<Xlink> xlinks = new Stack<Xlink>();

            TreeChangedNode curr = deleted;
            while (curr.Deleted)
            {
                if (curr.Xlinked)
                    xlinks.Push(curr.Xlink);

                curr = curr.Parent;
            }

            string cmPath = curr.GetCmPath();

            MountPointWithPath mountPathWithRelativePath = GetMountPoint(cmPath);

            MountPoint mount = mountPathWithRelativePath.Mount;

            while (xlinks.Count > 0)
            {
                Xlink xlink = xlinks.Pop();

                mount = new MountPoint(
                    MountPointId.BuildForXlink(xlink.GUID, mount.Id),
                    xlink.RepSpec);
            }

            return mount;
        }

        /// <summary>
        /// Walks down from the root one name at a time and returns null at the first missing name.
        /// Splitting "/a/b" gives "", "a", "b", so the loop starts at index 1 to skip the empty
        /// segment before the leading slash.
        /// </summary>
        TreeChangedNode GetChange(string cmPath, TreeChangedNode chgRoot)
        {
            if (cmPath == "/")
                return chgRoot;

            string[] items = cmPath.Split(new char[] { '/' });

            TreeChangedNode curr = chgRoot;

            for (int i = 1; i < items.Length; i++)
            {
                curr = curr.GetChildByName(items[i]) as TreeChangedNode;

                if (curr == null)
                    return null;
            }

            return curr;
        }

        /// <summary>
        /// A null input returns null and an empty one returns an empty list. Each path is resolved,
        /// following symlinks only with ProcessSymlinks. Recursive requests go through
        /// CommandLinePaths.FilterPaths while others only drop duplicates, and the result is
        /// converted to cm paths.
        /// </summary>
        public List<string> GetUncoCmPaths(
            IList<string> paths,
            UndoCheckoutModifiers flags)
        {
            if (paths == null)
                return null;

            if (paths.Count == 0)
                return new List<string>();

            PathResolver resolver = new PathResolver();

            bool bProcessSymlinks = IsFlagEnabled(flags, UndoCheckoutModifiers.ProcessSymlinks);

            List<string> cpPaths = new List<string>();
            foreach (string path in paths)
            {
                mLog.DebugFormat(
                    "GetUncoCmPaths - Going to resolve the path: {0}", path);

                string cpPath = resolver.GetPathWithSymlink(
                    path,
                    bProcessSymlinks);

                cpPaths.Add(cpPath);
            }

            if (IsFlagEnabled(flags, UndoCheckoutModifiers.Recurse))
            {
                CommandLinePaths.FilterPaths(cpPaths);
            }
            else
            {
                FilterDuplicatePaths(cpPaths);
            }

            return ConverToCmPaths(cpPaths);
        }

        /// <summary>
        /// Sorts the list in place, then removes entries that IsSamePath treats as equal to the
        /// entry right before them. A single path is returned as is, and an empty list skips the
        /// loop.
        /// </summary>
        void FilterDuplicatePaths(List<string> paths)
        {
            if (paths.Count == 1)
                return;

            paths.Sort(PathHelper.GetPathMatchSorter());

            for (int i = 0; i < paths.Count - 1; i++)
            {
                string currPath = paths[i];
                int currIndex = i + 1;
                while (currIndex < paths.Count && PathHelper.IsSamePath(paths[currIndex], currPath))
                {
                    paths.RemoveAt(currIndex);
                }
            }
        }

        /// <summary>
        /// Converts each client path against the workspace root, keeping the order; null returns
        /// null.
        /// </summary>
        List<string> ConverToCmPaths(IList<string> paths)
        {
            if (paths == null)
                return null;

            List<string> cmPaths = new List<string>();

            foreach (string wkPath in paths)
            {
                cmPaths.Add(WorkspacePath.ClientToCM(wkPath, mWkInfo.ClientPath));
            }

            return cmPaths;
        }

        /// <summary>
        /// Workspace paths use the platform directory separator.
        /// </summary>
        string GetWorkspacePath(string cmPath)
        {
            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);
        }

        string GetNodeWorkspacePath(TreeChangedNode node)
        {
            string cmPath = GetNodeCmPath(node);

            return GetWorkspacePath(cmPath);
        }

        string GetNodeCmPath(TreeChangedNode node)
        {
            return node.GetCmPath();
        }

        /// <summary>
        /// Silent suppresses both the progress tick and the message. A move undo also passes its
        /// source path.
        /// </summary>
        void NotifyUndoChange(string path, string srcPath, UndoCheckoutModifiers flags)
        {
            if (IsFlagEnabled(flags, UndoCheckoutModifiers.Silent))
                return;

            if (mProgressNotifier != null)
                mProgressNotifier.NotifyProgress();

            string message = String.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdUncheckedOut), 
                path);

            if (srcPath == null)
            {
                NotifyRawMessage(message, path);
                return;
            }

            NotifyRawMessage(message, path, srcPath);
        }

        /// <summary>
        /// Wraps any disk move failure in a localized message naming both paths, keeping the
        /// original as the inner exception. A period is added when the message lacks one, so
        /// "Access denied" becomes "Access denied.".
        /// </summary>
        void MoveOnDisk(string fromPath, string toPath)
        {
            try
            {
                mDiskHandler.MoveOnDisk(fromPath, toPath);
            }
            catch (Exception ex)
            {
                string exceptionMessage = ex.Message 
                    + (ex.Message.EndsWith(".") ? string.Empty : ".");

                string finalError = String.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UndoUnableToMove),
                    fromPath, toPath, exceptionMessage);

                throw new Exception(finalError, ex);
            }
        }

        RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec)
        {
            return mRepSpecResolver.GetRepInfo(repSpec);
        }

        /// <summary>
        /// The resolver is built on first use and rebuilt after
        /// InvalidateRepositoryResolverIfIsXlink clears it.
        /// </summary>
        MountPointWithPath GetMountPoint(string cmPath)
        {
            if (mMountPointResolver == null)
                mMountPointResolver = mTreeHandler.GetMountPointResolver(mWkInfo);

            return mMountPointResolver.GetMountPointFromPath(cmPath);
        }

        void InvalidateRepositoryResolverIfIsXlink(TreeChangedNode chg)
        {
            if (!chg.Xlinked)
                return;

            mMountPointResolver = null;
        }

        /// <summary>
        /// Restores the replaced protection when one was recorded, and the item's current
        /// protection otherwise.
        /// </summary>
        static int GetItemFsProtectionToRestore(TreeChangedNode chg)
        {
            return chg.IsReplacedFsProtection ?
                chg.ReplacedFsProtection : chg.ItemFSProtection;
        }

        /// <summary>
        /// Orders same-named or sibling changes for undo. Non-deleted nodes come before deleted
        /// ones, and within the same deleted state, nodes with more children come first. Example:
        /// two non-deleted nodes with 3 and 1 children give -(3.CompareTo(1)) = -1, so the one with
        /// 3 goes first.
        /// </summary>
        class TreeChangedNodeUncoPrecedenceComparer : IComparer<TreeChangedNode>
        {
            public int Compare(TreeChangedNode x, TreeChangedNode y)
            {
                if (x == y)
                    return 0;

                if (x.Deleted == y.Deleted)
                    return -x.ChildrenCount.CompareTo(y.ChildrenCount);

                if (x.Deleted)
                    return 1;

                if (y.Deleted)
                    return -1;

                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Null only when injected as null; every use checks for that first.
        /// </summary>
        readonly IDeletedChangeset mDeletedChangeset;
        readonly IIncomingChangesFileConflict mIncomingChangesFileConflict;

        WorkspaceInfo mWkInfo;
        IProgressNotifier mProgressNotifier;

        IDiskHandler mDiskHandler;

        IXlinkResolver mXlinkResolver;
        IRepositorySpecResolver mRepSpecResolver;

        /// <summary>
        /// Cached mount resolver, built on demand by GetMountPoint.
        /// </summary>
        IMountPointResolver mMountPointResolver;

        ReadOnlySetter mReadOnlySetter;

        ICloakedRulesLoader mCloakedRulesLoader;
        XlinkEditionChecker mXlinkEditionChecker;
        UncoTreeProvider mTreeProvider;

        IWorkspaceTreeHandler mTreeHandler;
        IOperationsHandler mOpHandler;
        ITransactionManager mTrManager;
        IItemHandlerProvider mItemHandlerProvider;

        IUncoFileDownloader mDownloader;

        /// <summary>
        /// Filled by DownloadFileRevision and consumed by UnloadItems in UndoChanges; it belongs to
        /// the instance, not to one walk.
        /// </summary>
        readonly List<string> mMissingRevisionsPathsToUnloadFromWk =
            new List<string>();
    }
}
