/*
 * Edits a changed tree, rooted at the head tree, to reflect add, copy, delete, move, change and
 * replace operations addressed by repository paths. Every path is walked from the root, and each
 * plain node on the way is converted in place into a changed node, so later edits mutate the same
 * objects. Structural edits mark the affected parent directory as checked out. The finder updater
 * is told about each node that is added, moved, converted or removed, so item-id lookups stay
 * consistent with the tree.
 */
using System;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.Client.GameUI.Checkin.TreeOperations;

namespace Codice.Client.GameUI.Checkin
{
    public class ChangedTreeOperations
    {
        /// <summary>
        /// The tree passed in is mutated by every operation, so the caller sees all edits on this
        /// same object.
        /// </summary>
        public ChangedTreeOperations(
            TreeChangedNode headChgTree,
            IHeadNodeFinderUpdater finderUpdater)
        {
            mChgTree = headChgTree;
            mFinderUpdater = finderUpdater;
        }

        public void AddNode(
            string cmPath, RevisionInfo revInfo, ClientXlink xlink)
        {
            // Resolving the parent converts the whole ancestor chain to changed nodes and checks
            // the parent out, since adding a child changes the directory.
            TreeChangedNode parent = GetParentForStructureChange(cmPath);

            TreeChangedNode added = new TreeChangedNode(
                MergePathOperations.GetName(cmPath),
                revInfo,
                TreeNodeStatus.Added);

            // Added nodes are marked checked out here, whereas CopyNode leaves copied nodes as
            // constructed.
            added.CheckedOut = true;

            added.Xlink = xlink;

            parent.AddChild(added);

            mFinderUpdater.UpdateItem(parent.ItemId, added.ItemId, added);
        }

        public void CopyNode(string cmPath, RevisionInfo revInfo)
        {
            TreeChangedNode parent = GetParentForStructureChange(cmPath);

            TreeChangedNode added = new TreeChangedNode(
                MergePathOperations.GetName(cmPath),
                revInfo,
                TreeNodeStatus.Copied);

            parent.AddChild(added);

            mFinderUpdater.UpdateItem(parent.ItemId, added.ItemId, added);
        }

        public void DeleteNode(string cmPath)
        {
            TreeChangedNode deleted = ProcessNodeToModify(cmPath);

            // Deleting an entry changes its directory, so the parent is checked out. The finder
            // entry is removed before ChangedNodeDeleter runs on the node.
            deleted.Parent.CheckedOut = true;

            mFinderUpdater.RemoveItem(deleted.ItemId);

            ChangedNodeDeleter.Delete(deleted);
        }

        public void MoveNode(
            string srcCmPath,
            string dstCmPath)
        {
            TreeChangedNode moved = ProcessNodeToModify(srcCmPath);

            TreeChangedNode parent = moved.Parent;
            // The destination parent is resolved, and possibly converted, before any child is
            // removed from the source parent.
            TreeChangedNode dstParent = GetParentForStructureChange(dstCmPath);

            string dstName = MergePathOperations.GetName(dstCmPath);

            parent.CheckedOut = true;

            // A node not already part of a move, copy or add becomes a source/destination pair.
            // The source stays under the old parent with the old name, and the destination goes
            // under the new parent with the new name; only the destination is registered with the
            // finder.
            if (!moved.MovedDst && !moved.Copied && !moved.Added)
            {
                TreeMovedNode newSrc;
                TreeMovedNode newDst;

                ChangedNodeConverter.BuildMovedNodes(
                    moved, dstName, out newSrc, out newDst);

                parent.RemoveChild(moved);
                parent.AddChild(newSrc);

                dstParent.AddChild(newDst);

                mFinderUpdater.UpdateItem(dstParent.ItemId, newDst.ItemId, newDst);
                return;
            }

            // Moving a move destination back under its source's parent with its source's name
            // undoes the move. Both halves are removed and one plain changed node takes their
            // place. Example: a file moved from /a/f to /b/g and then moved from /b/g to /a/f is
            // restored as a single node /a/f.
            if (moved.MovedDst && IsUndoMove(moved as TreeMovedNode, dstParent, dstName))
            {
                TreeMovedNode mvDstNode = moved as TreeMovedNode;
                TreeMovedNode mvSrcNode = mvDstNode.GetSource();

                TreeChangedNode restored =
                    TreeMovedNodeConverter.ConvertMovedToNormalChangedNode(mvDstNode);

                restored.Name = dstName;

                parent.RemoveChild(mvDstNode);
                dstParent.RemoveChild(mvSrcNode);

                dstParent.AddChild(restored);
                mFinderUpdater.UpdateItem(dstParent.ItemId, restored.ItemId, restored);
                return;
            }

            // Any remaining node, such as an existing move destination, a copy or an added node,
            // is simply relocated and renamed. Only a change of parent needs a finder update.
            if (parent != dstParent)
            {
                parent.RemoveChild(moved);
                dstParent.AddChild(moved);

                mFinderUpdater.UpdateItem(dstParent.ItemId, moved.ItemId, moved);
            }

            moved.Name = dstName;
        }

        public TreeChangedNode ChangeNode(string cmPath)
        {
            TreeChangedNode changed = ProcessNodeToModify(cmPath);
            changed.CheckedOut = true;
            return changed;
        }

        /// <summary>
        /// A normal node that is replaced is marked as copied. The current revision is saved as the
        /// replaced revision before the new revision overwrites it, so these two steps cannot be
        /// swapped.
        /// </summary>
        public void ReplaceNode(string cmPath, RevisionInfo newRevision)
        {
            TreeChangedNode changed = ProcessNodeToModify(cmPath);

            if (changed.Status == TreeNodeStatus.Normal)
                changed.Status = TreeNodeStatus.Copied;

            changed.SetAsReplaced(changed.RevInfo);
            changed.RevInfo = newRevision;
        }

        /// <summary>
        /// Throws when the path is not an xlink or when the xlink is unresolved. Otherwise it
        /// returns the xlink node for operations inside the xlink.
        /// </summary>
        public TreeChangedNode GetXlinkSubTree(string cmPath, string localXlinkCmPath)
        {
            TreeChangedNode xlink = ProcessNodeToModify(cmPath);

            if (!xlink.Xlinked)
                throw new NotSupportedException(
                    string.Format("The path {0} is not an xlink", cmPath));

            if (xlink.ClientXLink.IsUnresolved)
                throw new CmClientException(
                    "GAMEUI_CI_INSIDE_UNRESOLVED_XLINK_NOT_ALLOWED", localXlinkCmPath);

            return xlink;
        }

        /// <summary>
        /// Only walks the path so that every node on it becomes a changed node; no status or
        /// checkout flag is changed.
        /// </summary>
        public void CreateStructureNode(string cmPath)
        {
            ProcessNodeToModify(cmPath);
        }

        /// <summary>
        /// The parent is derived from the path alone, so the node named by cmPath does not need to
        /// exist yet.
        /// </summary>
        TreeChangedNode GetParentForStructureChange(string cmPath)
        {
            TreeChangedNode parent = ProcessNodeToModify(
                MergePathOperations.GetParent(cmPath));

            if (!parent.CheckedOut)
                parent.CheckedOut = true;

            return parent;
        }

        TreeChangedNode ProcessNodeToModify(string cmPath)
        {
            // "/" is the root node itself; splitting it would yield two empty elements.
            if (cmPath == "/")
                return mChgTree;

            // The first element is an empty string
            string[] pathElems = cmPath.Split('/');

            TreeChangedNode parent = mChgTree;
            // Starting at index 1 skips the leading empty element. Example: "/a/b" splits into "",
            // "a", "b", and the walk descends into a, then b.
            for (int i = 1; i < pathElems.Length; i++)
                parent = ProcessChildToModify(cmPath, parent, pathElems[i]);

            return parent;
        }

        TreeChangedNode ProcessChildToModify(
            string cmPath, TreeChangedNode parent, string name)
        {
            // A missing child aborts the walk with the full path in the message. Nodes converted
            // earlier in the same walk stay converted.
            TreeNode node = parent.GetChildByName(name);
            if (node == null)
                throw new Exception(string.Format("The node {0} was not found", cmPath));

            TreeChangedNode chgNode = node as TreeChangedNode;
            if (chgNode != null)
                return chgNode;

            // A plain node is replaced in its parent by a changed copy. The finder is then pointed
            // at the new object so that id lookups do not return the discarded node.
            chgNode = ChangedNodeConverter.ConvertToChanged(parent, node);

            mFinderUpdater.UpdateItem(node.ItemId, chgNode);
            return chgNode;
        }

        /// <summary>
        /// A move counts as undone only when the destination goes back under the very parent object
        /// of its source and takes the source's name.
        /// </summary>
        bool IsUndoMove(TreeMovedNode mvDstNode, TreeChangedNode dstParent, string dstName)
        {
            TreeMovedNode mvSrcNode = mvDstNode.GetSource();

            if ((mvSrcNode.Parent != dstParent))
                return false;

            return mvSrcNode.Name == dstName;
        }

        TreeChangedNode mChgTree;
        IHeadNodeFinderUpdater mFinderUpdater;
    }
}
