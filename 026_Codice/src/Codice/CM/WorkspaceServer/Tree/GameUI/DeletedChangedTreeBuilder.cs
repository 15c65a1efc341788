/*
 * Marks a changed-tree subtree as deleted after filling in any workspace children it is missing.
 * BuildDeletedItemChangedTree first mirrors the workspace node's children into the changed node by
 * name, recursively. SetChangedTreeAsDeleted then walks the result breadth-first. On that walk,
 * already-deleted and moved-source nodes are skipped along with their subtrees, and added or
 * copied nodes are detached. A moved destination collapses into a normal node at the source's
 * place, and every other node gets Deleted status. When a parent already holds a deleted sibling
 * for the same item, the two are merged or one is dropped, and the duplicate is logged.
 */
using System.Collections.Generic;
using Codice.LogWrapper;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.Tree;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    public static class DeletedChangedTreeBuilder
    {
        public static void BuildDeletedItemChangedTree(
            WorkspaceTreeNode wkNode,
            TreeChangedNode chgNode)
        {
            // A workspace leaf skips the merge, but the changed node is still marked deleted.
            if (wkNode.HasChildren)
                BuildChangedTree(wkNode, chgNode);

            SetChangedTreeAsDeleted(chgNode);
        }

        static void BuildChangedTree(
            WorkspaceTreeNode wkNode,
            TreeChangedNode chgNode)
        {
            foreach (WorkspaceTreeNode wkChild in wkNode.Children)
            {
                // Children are matched by name. An existing changed child keeps its own state, and
                // only absent children are built from the workspace node.
                TreeChangedNode chgChild = chgNode.GetChildByName(wkChild.Name) as TreeChangedNode;

                if (chgChild == null)
                {
                    chgChild = ChangedNodeBuilder.BuildFromWorkspaceTreeNode(wkChild);
                    chgNode.AddChild(chgChild);
                }

                if (!wkChild.HasChildren)
                    continue;

                BuildChangedTree(wkChild, chgChild);
            }
        }

        static void SetChangedTreeAsDeleted(TreeChangedNode chgSubTree)
        {
            // Each node is converted before its children are enqueued, so the walk continues from
            // the converted node, which for a moved destination is the replacement node.
            Queue<TreeChangedNode> toProcessNodes = new Queue<TreeChangedNode>();

            toProcessNodes.Enqueue(chgSubTree);

            while (toProcessNodes.Count > 0)
            {
                TreeChangedNode chgNode = toProcessNodes.Dequeue();

                // A skipped node's children are never enqueued, so an already-deleted or
                // moved-source subtree is left untouched.
                if (chgNode.Deleted)
                    continue;

                if (chgNode.MovedSrc)
                    continue;

                // An added or copied item did not exist before, so it is removed from its parent
                // rather than marked deleted, and its subtree goes with it.
                if (chgNode.Added || chgNode.SimpleCopied)
                {
                    chgNode.Parent.RemoveChildByReference(chgNode);
                    continue;
                }

                // This is looked up before conversion, while the current node is not yet Deleted,
                // so the search cannot return the node itself.
                TreeChangedNode deletedChildExisting = GetDeletedChildForItem(chgNode.Parent, chgNode.ItemId);

                // The result is reassigned because a moved destination is replaced by a new node,
                // and the rest of the loop must act on that replacement.
                chgNode = ConvertToDeleted(chgNode);
                
                AvoidDuplicatedDeleted(deletedChildExisting, chgNode);

                if (!chgNode.HasChildren)
                    continue;

                foreach (TreeChangedNode chgChild in chgNode.Children)
                    toProcessNodes.Enqueue(chgChild);
            }
        }

        static TreeChangedNode ConvertToDeleted(TreeChangedNode chgNode)
        {
            if (chgNode.MovedDst)
                return ConvertMovedToDeleted((TreeMovedNode)chgNode);

            ConvertNormalToDeleted(chgNode);
            return chgNode;
        }

        /// <summary>
        /// Collapses the moved pair into one deleted node that takes the source's name and parent,
        /// then removes both moved nodes.
        /// </summary>
        static TreeChangedNode ConvertMovedToDeleted(TreeMovedNode mvDst)
        {
            TreeMovedNode mvSrc = mvDst.GetSource();

            // The source parent is read before the source is removed, because the replacement node
            // is added there.
            TreeChangedNode parent = mvSrc.Parent;

            TreeChangedNode normalChgNode = TreeMovedNodeConverter.ConvertMovedToNormalChangedNode(mvDst);
            normalChgNode.Name = mvSrc.Name;

            ConvertNormalToDeleted(normalChgNode);

            parent.RemoveChildByReference(mvSrc);
            mvDst.Parent.RemoveChildByReference(mvDst);

            parent.AddChild(normalChgNode);

            return normalChgNode;
        }

        static void ConvertNormalToDeleted(TreeChangedNode chgNode)
        {
            // A replaced node reverts to the revision info it had before the replacement, and the
            // replacement is cleared.
            if (chgNode.Replaced)
            {
                chgNode.UpdateRevisionInfo(chgNode.ReplacedRevInfo);
                chgNode.SetAsReplaced(null);
            }

            // The filesystem protection in place before a replacement is restored in the same way.
            if (chgNode.IsReplacedFsProtection)
            {
                chgNode.ItemFSProtection = chgNode.ReplacedFsProtection;
                chgNode.CleanReplacedFsProtection();
            }

            chgNode.CheckedOut = false;
            chgNode.Status = TreeNodeStatus.Deleted;
        }

        /// <summary>
        /// Returns the first deleted child of node whose ItemId equals itemId, or null if there is
        /// none.
        /// </summary>
        static TreeChangedNode GetDeletedChildForItem(TreeChangedNode node, object itemId)
        {
            foreach (TreeChangedNode child in node.Children)
            {
                if (!child.Deleted)
                    continue;

                if (child.ItemId.Equals(itemId))
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Keeps one deleted node per item under a parent. If the existing one has no children it
        /// is removed. Otherwise, if the new one has none, the new one is removed. If both have
        /// children, the existing children move under chgNode and the existing node is removed.
        /// </summary>
        static void AvoidDuplicatedDeleted(
            TreeChangedNode existingDeleted, TreeChangedNode chgNode)
        {
            if (existingDeleted == null)
                return;

            mLog.ErrorFormat("The item {0} at '{1}' & '{2}' is deleted twice. Duplicated avoided at '{2}'.",
                chgNode.ItemId, chgNode.GetCmPath(), existingDeleted.GetCmPath());

            if (!existingDeleted.HasChildren)
            {
                existingDeleted.Parent.RemoveChildByReference(existingDeleted);
                return;
            }

            if (!chgNode.HasChildren)
            {
                chgNode.Parent.RemoveChildByReference(chgNode);
                return;
            }

            foreach (TreeChangedNode child in existingDeleted.Children)
                chgNode.AddChildWithoutChecks(child);
            existingDeleted.Parent.RemoveChildByReference(existingDeleted);
        }

        static readonly ILog mLog = LogManager.GetLogger("TreeOperations");
    }
}
