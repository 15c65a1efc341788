/*
 * Prunes the change tree upward from a given node after an undo. At each step it reverts a
 * checkout that no longer needs to be kept, detaches nodes left empty, and stops at the first
 * added or non-normal node. The walk climbs through Parent links and can wipe the whole change
 * tree when the root itself becomes empty. Callers such as UncoTreeOperations hold the writer
 * lock, and the workspace tree passed in is used without any locking of its own.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal static class UnsafeCleanChangedStructure
    {
        internal static void FromCmPath(
            string cmPath,
            WorkspaceTree unsafeWorkspaceTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            TreeChangedNode chgTree =
                unsafeWorkspaceTree.UnsafeGetInternalChangesTree(false);

            // A workspace with no change tree, or with no change node at cmPath, is left as it is.
            if (chgTree == null)
                return;

            TreeChangedNode chg = TreeWalker.GetNodeForPath(
                cmPath, chgTree) as TreeChangedNode;

            if (chg == null)
                return;

            FromChgNode(chg, unsafeWorkspaceTree, wkRevInfoCache);
        }

        internal static void FromChgNode(
            TreeChangedNode chg,
            WorkspaceTree unsafeWorkspaceTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            // Walks from chg toward the root, one parent per loop iteration.
            TreeChangedNode node = chg;

            while (node != null)
            {
                // An added node and everything above it are left untouched, because an addition is
                // not cleaned.
                if (node.Added)
                    return;

                // A checkout is reverted only when it is no longer needed. Files always need it,
                // so only directories can be reverted here.
                if (node.CheckedOut && !NeedLeftAsCheckout(node, unsafeWorkspaceTree))
                {
                    UndoWkNodeCo(
                        node.GetCmPath(), node.RevInfo, node.ItemFSProtection,
                        unsafeWorkspaceTree, wkRevInfoCache);

                    node.CheckedOut = false;
                }

                // Copied, moved or deleted nodes end the walk after any checkout undo, so they are
                // never removed.
                if (!node.Normal)
                    return;

                TreeChangedNode parent = node.Parent;

                // An empty node that is not checked out is detached from its parent. The walk then
                // still visits that parent, which may become empty as well.
                if (!node.HasChildren && !node.CheckedOut)
                {
                    if (parent == null)
                    {
                        // A parentless node that is not the current root is detached already, so
                        // nothing more is done.
                        if (!IsRootNode(node, unsafeWorkspaceTree))
                            return;

                        unsafeWorkspaceTree.UnsafeCleanInternalChangesTree();
                    }
                    else
                    {
                        parent.RemoveChild(node);
                    }
                }

                node = parent;
            }
        }

        static bool NeedLeftAsCheckout(
            TreeChangedNode chgNode, WorkspaceTree unsafeWkTree)
        {
            // An xlink whose target differs from the workspace copy must stay checked out.
            if (IsEditedXlink(chgNode, unsafeWkTree))
                return true;

            if (!chgNode.IsDirectory())
            {
                // xlinks can't be left checked out, and files are compared
                // at the client for changes. Other items are left checked out
                // as a UI optimization to compare at the client instead of
                // waiting the server returning the info.
                return true;
            }

            if (chgNode.IsReplacedFsProtection)
            {
                // If fsprotection has been modified by the user but it has been replaced
                // we need to keep the "checkout" until the user restores the original
                // fsprotection. This will force this method to call to UndoWkNodeCo
                // and restore the original fsprotection.
                return true;
            }

            return Codice.Client.Common.Tree.TreeChangedNodeOperations.NeedCheckout(chgNode);
        }

        /// <summary>
        /// Compares the change node's xlink with the one stored on the workspace tree node at the
        /// same cm path. It returns false when no xlink node exists there.
        /// </summary>
        static bool IsEditedXlink(
            TreeChangedNode chgNode, WorkspaceTree unsafeWkTree)
        {
            if (!chgNode.Xlinked)
                return false;

            XlinkWorkspaceTreeNode xlinkWkNode =
                unsafeWkTree.UnsafeGetInternalNodeFromCmPath(chgNode.GetCmPath())
                as XlinkWorkspaceTreeNode;

            if (xlinkWkNode == null)
                return false;

            return XlinkChangedChecker.IsChanged(
                chgNode.Xlink, xlinkWkNode.Xlink);
        }

        static bool IsRootNode(
            TreeChangedNode chgNode, WorkspaceTree unsafeWkTree)
        {
            // Identity comparison with the current internal change tree, not a path comparison.
            return ReferenceEquals(chgNode,
                unsafeWkTree.UnsafeGetInternalChangesTree(false));
        }

        static void UndoWkNodeCo(
            string cmPath,
            RevisionInfo revInfo,
            int fsProtection,
            WorkspaceTree unsafeWkTree,
            IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            WorkspaceTreeNode wkNode =
                unsafeWkTree.UnsafeGetInternalNodeFromCmPath(cmPath);

            WorkspaceTreeNode.Update.UpdateRevisionAndFsProt(
                wkNode,
                wkRevInfoCache.Add(wkNode.RepSpec, revInfo),
                fsProtection);
        }
    }
}
