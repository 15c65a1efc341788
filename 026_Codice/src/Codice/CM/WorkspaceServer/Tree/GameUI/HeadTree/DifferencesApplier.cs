/*
 * Applies an ordered list of tree differences to a tree in place and returns the resulting root.
 * Each difference locates its nodes by path through TreeWalker. Adds attach a new node under the
 * parent, changes update protection, revision and xlink data, deletes detach a child, and moves
 * detach a node and reattach it under the destination parent with the new name. A difference on
 * the root path replaces the root, or sets it to null when deleted, and any missing path or xlink
 * mismatch throws.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    public static class DifferencesApplier
    {
        public static TreeNode ApplyDifferences(
            List<Codice.CM.Common.Merge.Difference> diffs,
            TreeNode tree)
        {
            // A null or empty list leaves the tree untouched and returns the same instance.
            if (diffs == null || diffs.Count == 0)
                return tree;

            TreeNode rootTree = tree;

            // Differences are applied in list order, so the add of a parent directory must come
            // before any difference inside it.
            foreach (Difference diff in diffs)
            {
                switch (diff.Status)
                {
                    case Difference.DiffNodeStatus.Added:
                        if (IsRoot(diff))
                        {
                            rootTree = GetAddedNode(diff);
                            break;
                        }

                        ApplyAdded(diff, rootTree);
                        break;

                    case Difference.DiffNodeStatus.Changed:
                        ApplyChanged(diff, rootTree);
                        break;

                    case Difference.DiffNodeStatus.Deleted:
                        if (IsRoot(diff))
                        {
                            rootTree = null;
                            break;
                        }

                        ApplyDeleted(diff, rootTree);
                        break;

                    case Difference.DiffNodeStatus.Moved:
                        ApplyMoved((DiffMoved)diff, rootTree);
                        break;

                    default:
                        throw new NotSupportedException(
                            string.Format("Not supported status {0}", diff.Status));
                }
            }

            return rootTree;
        }

        static bool IsRoot(Difference diff)
        {
            // Example: a difference on "/" with parent item id -1 is the root; "/src", or "/" with
            // any other parent id, is not.
            return diff.ParentItemId == -1 && diff.Path == "/";
        }

        static void ApplyAdded(Difference diff, TreeNode tree)
        {
            // The parent must already exist; e.g. for "/src/a.cs", the node "/src" is found and
            // gets a new child named "a.cs".
            TreeNode parent = GetNode(
                MergePathOperations.GetParent(diff.Path), tree);

            TreeNode addedNode = GetAddedNode(diff);
            parent.AddChild(addedNode);
        }

        static TreeNode GetAddedNode(Difference diff)
        {
            TreeNode addedNode = new TreeNode(
                MergePathOperations.GetName(diff.Path), diff.RevInfo,
                diff.ItemFSProtection);

            // Xlink differences wrap the plain node so that it carries the xlink as well.
            if (IsXlinkDifference(diff))
                addedNode = new XlinkTreeNode(
                    addedNode, ((DiffXlinkChanged)diff).Xlink);

            return addedNode;
        }

        static void ApplyChanged(Difference diff, TreeNode tree)
        {
            TreeNode nodeToChange = GetNode(diff.Path, tree);

            // Protection is applied on its own, and a protection-only change returns before any
            // revision or xlink check.
            if (diff.IsItemFSProtectionChanged)
                nodeToChange.ItemFSProtection = diff.ItemFSProtection;

            if (!diff.IsContentChanged)
                return;

            nodeToChange.UpdateRevisionInfo(diff.RevInfo);

            // The node kind must match the difference kind: a plain difference on an xlink node,
            // or an xlink difference on a plain node, throws.
            if (!IsXlinkDifference(diff))
            {
                if (!XlinkTreeNode.IsXlinkNode(nodeToChange))
                    return;

                throw new Exception(
                    string.Format(
                        "No xlink expected at {0}", diff.Path));
            }

            if (!XlinkTreeNode.IsXlinkNode(nodeToChange))
                throw new Exception(
                    string.Format(
                        "Xlink expected at {0}", diff.Path));

            ((XlinkTreeNode)nodeToChange).
                UpdateXlink(((DiffXlinkChanged)diff).Xlink);
        }

        static void ApplyDeleted(Difference diff, TreeNode tree)
        {
            TreeNode parent = GetNode(
                MergePathOperations.GetParent(diff.Path), tree);

            TreeNode child = parent.GetChildByName(
                MergePathOperations.GetName(diff.Path));

            if (child == null)
                throw BuildPathNotFoundError(diff.Path);

            parent.RemoveChild(child);
        }

        static void ApplyMoved(DiffMoved diff, TreeNode tree)
        {
            TreeNode srcParentNode = GetNode(
                MergePathOperations.GetParent(diff.SrcPath), tree);

            TreeNode movedNode = srcParentNode.GetChildByName(
                MergePathOperations.GetName(diff.SrcPath));

            if (movedNode == null)
                throw BuildPathNotFoundError(diff.SrcPath);

            // The same parent item id means a rename in place, so the source parent is reused;
            // otherwise the destination parent is looked up before the node is detached. Example:
            // moving "/a/x" to "/b/y" finds "/a", detaches x, renames it y and adds it to "/b".
            TreeNode destParentNode = diff.SrcParentItemId == diff.DstParentItemId
                ? srcParentNode
                : GetNode(
                    MergePathOperations.GetParent(diff.DstPath), tree);

            movedNode.Name = MergePathOperations.GetName(diff.DstPath);

            srcParentNode.RemoveChild(movedNode);
            destParentNode.AddChild(movedNode);
        }

        static bool IsXlinkDifference(Difference diff)
        {
            return diff is DiffXlinkChanged;
        }

        /// <summary>
        /// Throws instead of returning null, so callers never handle a missing node themselves.
        /// </summary>
        static TreeNode GetNode(string path, TreeNode tree)
        {
            TreeNode result = TreeWalker.GetNodeForPath(path, tree);

            if (result == null)
                throw BuildPathNotFoundError(path);

            return result;
        }

        static Exception BuildPathNotFoundError(string path)
        {
            return new Exception(
                string.Format("The node {0} was not found", path));
        }
    }
}
