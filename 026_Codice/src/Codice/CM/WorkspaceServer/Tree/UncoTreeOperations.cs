/*
 * Undoes a single pending change in a workspace's change tree and keeps the cached workspace tree
 * and transformer rules in step. UndoChanged takes the tree's writer lock and picks one undo
 * routine based on the node's flags. Each routine resets revision and file-system protection on
 * the workspace node, reshapes the change node, and then prunes empty normal nodes upward through
 * UnsafeCleanChangedStructure. Callers that only read internal nodes must bracket their calls with
 * AcquireWkReaderLock and RelaseWkReaderLock, since those getters assert that the reader lock is
 * held.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.Commands.WkTree;
using CmPathHelper = Codice.Client.Common.WorkspacePath;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class UncoTreeOperations : IUncoTreeOperations
    {
        private UncoTreeOperations(
            string wkPath,
            WorkspaceTree wkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache,
            TransformerRulesOperations rulesOperations)
        {
            mWkPath = wkPath;
            mWkTree = wkTree;
            mWkRevInfoCache = wkRevInfoCache;
            mRulesOperations = rulesOperations;
        }

        /// <summary>
        /// Binds to the workspace tree that is cached at build time, along with the shared revision
        /// info cache and a rules helper for the same workspace.
        /// </summary>
        public static UncoTreeOperations Build(WorkspaceInfo wkInfo)
        {
            var wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            return new UncoTreeOperations(
                wkInfo.ClientPath, wkTree,
                TreeRevisionInfoCacheFactory.Get(),
                new TransformerRulesOperations(wkInfo));
        }

        public void AcquireWkReaderLock()
        {
            mWkTree.AcquireReaderLock();
        }

        public void RelaseWkReaderLock()
        {
            mWkTree.ReleaseReaderLock();
        }

        /// <summary>
        /// Returns the live internal change tree, not a copy, so it is only valid while the reader
        /// lock is held.
        /// </summary>
        public TreeChangedNode GetInternalChgRoot()
        {
            CmAssert.AssertTrue(mWkTree.IsReaderLockHeld);

            return mWkTree.UnsafeGetInternalChangesTree(false);
        }

        public WorkspaceTreeNode GetInternalWorkspaceNodeFromCmPath(string cmPath)
        {
            CmAssert.AssertTrue(mWkTree.IsReaderLockHeld);

            return mWkTree.UnsafeGetInternalNodeFromCmPath(cmPath);
        }

        public void UndoChanged(TreeChangedNode internalChgNode)
        {
            // A move is undone only through its destination node. The source half of a move, and a
            // null node, are ignored.
            if (internalChgNode == null || internalChgNode.MovedSrc)
                return;

            WorkspaceTree.WriterLockInfo lockInfo = mWkTree.AcquireWriterLock();

            try
            {
                // The flags are tested in a fixed order and only the first match runs. A node that
                // matches none of them is left untouched, although the lock is still released.
                if (internalChgNode.Normal)
                {
                    UndoCo(internalChgNode, mWkTree, mWkRevInfoCache);
                    return;
                }

                if (internalChgNode.Added)
                {
                    UndoAdded(internalChgNode, mWkPath, mWkTree, mWkRevInfoCache);
                    return;
                }

                if (internalChgNode.Deleted)
                {
                    UndoDeleted(internalChgNode, mWkTree, mWkRevInfoCache);
                    return;
                }

                if (internalChgNode.Copied)
                {
                    UndoCopied(internalChgNode, mWkPath, mWkTree, mWkRevInfoCache);
                    return;
                }

                if (internalChgNode.MovedDst)
                {
                    UndoMoved((TreeMovedNode)internalChgNode, mWkPath,
                        mWkTree, mWkRevInfoCache, mRulesOperations);
                    return;
                }
            }
            finally
            {
                // The finally block releases the writer lock even when an undo routine throws
                // CmClientException.
                mWkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        static void UndoCo(
            TreeChangedNode chg, WorkspaceTree wkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            // The replaced protection is restored first, so that UndoWkNodeCo below writes back
            // the original value.
            if (chg.IsReplacedFsProtection)
            {
                chg.ItemFSProtection = chg.ReplacedFsProtection;
                chg.CleanReplacedFsProtection();
            }

            string cmPath = chg.GetCmPath();

            if (chg.Xlinked)
                UndoWkXlinkEdition(cmPath, chg.ClientXLink, wkTree);

            // The workspace node is reset to the change node's revision only when the checkout is
            // no longer needed. Otherwise the node stays checked out and only cleanup runs.
            if (!TreeChangedNodeOperations.NeedCheckout(chg))
            {
                UndoWkNodeCo(
                    cmPath, chg.RevInfo, chg.ItemFSProtection, wkTree, wkRevInfoCache);
                chg.CheckedOut = false;
            }

            UnsafeCleanChangedStructure.FromChgNode(
                chg, wkTree, wkRevInfoCache);
        }

        static void UndoAdded(
            TreeChangedNode chg, string wkPath,
            WorkspaceTree wkTree, IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            string clientPath = chg.GetClientPath(wkPath);

            // Every node in the subtree must be Added. For example, an added directory that
            // contains a moved child throws CANNOT_UNDO_ADDED and changes nothing.
            if (!IsAddedStructure(chg))
                throw new CmClientException("CANNOT_UNDO_ADDED", clientPath);

            wkTree.RemoveWorkspaceItem(clientPath);

            // Children are cleared before conversion, because the whole added subtree is gone from
            // the workspace tree.
            chg.ClearChildren();

            TreeChangedNode parent = chg.Parent;

            // ConvertToNormal is given the parent and returns the node to use, so chg is
            // reassigned and later steps act on the converted node.
            chg = TreeChangedNodeOperations.ConvertToNormal(chg, parent);

            chg.CheckedOut = false;

            UnsafeCleanChangedStructure.FromChgNode(
                chg, wkTree, wkRevInfoCache);
        }

        static void UndoDeleted(
            TreeChangedNode chg, WorkspaceTree wkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            TreeChangedNode parent = chg.Parent;

            chg = TreeChangedNodeOperations.ConvertToNormal(chg, parent);

            chg.CheckedOut = false;

            UnsafeCleanChangedStructure.FromChgNode(
                chg, wkTree, wkRevInfoCache);
        }

        static void UndoCopied(
            TreeChangedNode chg, string wkPath,
            WorkspaceTree wkTree, IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            // A copy that still has child changes cannot be undone and throws before any state is
            // touched.
            if (chg.HasChildren)
            {
                throw new CmClientException("CANNOT_UNDO_COPIED");
            }

            wkTree.RemoveWorkspaceItem(chg.GetClientPath(wkPath));

            TreeChangedNode parent = chg.Parent;

            chg = TreeChangedNodeOperations.ConvertToNormal(
                chg, parent);

            chg.CheckedOut = false;

            // Here protection is restored on the converted node, after the workspace item has
            // already been removed.
            if (chg.IsReplacedFsProtection)
            {
                chg.ItemFSProtection = chg.ReplacedFsProtection;
                chg.CleanReplacedFsProtection();
            }

            UnsafeCleanChangedStructure.FromChgNode(
                chg, wkTree, wkRevInfoCache);
        }

        static void UndoMoved(
            TreeMovedNode dst,
            string wkPath,
            WorkspaceTree wkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache,
            TransformerRulesOperations rulesOperations)
        {
            TreeMovedNode src = dst.GetSource();
            CmAssert.AssertIsNotNull(src);

            TreeChangedNode srcParent = src.Parent;
            TreeChangedNode dstParent = dst.Parent;

            string srcCmPath = src.GetCmPath();
            string dstCmPath = dst.GetCmPath();

            // The arguments are reversed because undoing moves the item from dstCmPath back to
            // srcCmPath. A rule conflict throws before anything changes.
            rulesOperations.CheckMoveRestrictions(dstCmPath, srcCmPath);

            // The original parent no longer exists, so moving back is refused and the missing
            // parent directory is reported.
            if (srcParent.Deleted)
            {
                throw new CmClientException(
                    "CANNOT_UNDO_MOVED", srcCmPath, dstCmPath,
                    CmPathHelper.GetParentDirectory(srcCmPath));
            }

            // The revision is reset while the item is still at dstCmPath, because that is where
            // UnsafeGetInternalNodeFromCmPath finds it.
            UndoRevisionLoadedIfNeeded(dst, dstCmPath, wkTree, wkRevInfoCache);

            wkTree.Move(
                GetWkPathFromCmPath(wkPath, dstCmPath),
                GetWkPathFromCmPath(wkPath, srcCmPath));

            UndoChgMoved(dst, src, dstParent, srcParent);
            // The rules are rewritten from dst to src, the reverse of the original move, after the
            // tree move has been done.
            rulesOperations.ApplyMoveOnRules(dstCmPath, srcCmPath);

            // Both parents may have become empty normal nodes and are cleaned. When they are the
            // same node, cleanup runs only once.
            if (!ReferenceEquals(srcParent, dstParent))
                UnsafeCleanChangedStructure.FromChgNode(
                    dstParent, wkTree, wkRevInfoCache);

            UnsafeCleanChangedStructure.FromChgNode(
                srcParent, wkTree, wkRevInfoCache);
        }

        static void UndoChgMoved(
            TreeMovedNode dst, TreeMovedNode src, TreeChangedNode dstParent,
            TreeChangedNode srcParent)
        {
            // Both halves of the move pair are detached. A plain move with no checkout and no
            // child changes leaves no trace in the change tree.
            dstParent.RemoveChild(dst);
            srcParent.RemoveChild(src);

            if (!dst.CheckedOut && !dst.HasChildren)
                return;

            // Pending checkout or child changes are kept as a normal change node, renamed to the
            // source name and placed under the source parent.
            var movedToNormalChg = TreeMovedNodeConverter.
                ConvertMovedToNormalChangedNode(dst);

            movedToNormalChg.Name = src.Name;
            srcParent.AddChild(movedToNormalChg);
        }

        static string GetWkPathFromCmPath(string wkPath, string cmPath)
        {
            // The directory separator is taken from the workspace path, so converted paths match
            // its platform format.
            return CmPathHelper.GetWorkspacePathFromCmPath(
                wkPath, cmPath, CmPathHelper.GetDirectorySeparator(wkPath));
        }

        static void UndoRevisionLoadedIfNeeded(
            TreeMovedNode dst,
            string dstCmPath,
            WorkspaceTree wkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            // Nothing is undone unless the destination was checked out or replaced.
            if (!dst.CheckedOut && !dst.Replaced)
                return;

            // A directory that still needs checkout keeps its revision and state.
            if (dst.IsDirectory() && TreeChangedNodeOperations.NeedCheckout(dst))
                return;

            if (dst.Xlinked)
                UndoWkXlinkEdition(dstCmPath, dst.ClientXLink, wkTree);

            // A replaced node is rolled back to the revision it replaced, and a replaced
            // protection wins over the current one. SetAsReplaced(null) then clears the
            // replacement.
            RevisionInfo rev = dst.Replaced ? dst.ReplacedRevInfo : dst.RevInfo;
            int fsProtection = dst.IsReplacedFsProtection ?
                dst.ReplacedFsProtection : dst.ItemFSProtection;

            UndoWkNodeCo(dstCmPath, rev, fsProtection, wkTree, wkRevInfoCache);

            dst.SetAsReplaced(null);
            dst.CheckedOut = false;
        }

        static void UndoWkXlinkEdition(
            string cmPath, ClientXlink xlink, WorkspaceTree wkTree)
        {
            XlinkWorkspaceTreeNode xlinkWkNode =
                wkTree.UnsafeGetInternalNodeFromCmPath(cmPath)
                as XlinkWorkspaceTreeNode;

            // Returns without action if the node at cmPath is not an xlink node.
            if (xlinkWkNode == null)
                return;

            XlinkWorkspaceTreeNode.Update.UpdateXlink(
                xlinkWkNode, xlink);
        }

        static void UndoWkNodeCo(
            string cmPath, RevisionInfo revInfo, int fsProtection,
            WorkspaceTree wkTree, IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            WorkspaceTreeNode wkNode =
                wkTree.UnsafeGetInternalNodeFromCmPath(cmPath);

            WorkspaceTreeNode.Update.UpdateRevisionAndFsProt(
                wkNode,
                wkRevInfoCache.Add(wkNode.RepSpec, revInfo),
                fsProtection);
        }

        /// <summary>
        /// Recurses through all descendants. For example, an added node whose children are an added
        /// file and an added directory with no children returns true, while any non-added
        /// descendant returns false.
        /// </summary>
        static bool IsAddedStructure(TreeChangedNode chg)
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

        string mWkPath;
        WorkspaceTree mWkTree;
        IWorkspaceRevisionInfoCache mWkRevInfoCache;
        TransformerRulesOperations mRulesOperations;
    }
}
