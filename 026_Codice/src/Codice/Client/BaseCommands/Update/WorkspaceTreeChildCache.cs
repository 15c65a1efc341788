/*
 * Indexes the children of one workspace directory, so that tree children can be matched to their
 * workspace counterparts by key instead of by scanning. Children from another repository are
 * indexed only if they are xlinks or transformed. Workspace keys are the item id, or the GUID for
 * xlink nodes. Transformed nodes from another mount get the mount string as a prefix.
 * GetWorkspaceTreeNode must not be called after FreeCache, which drops the dictionary.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Update
{
    internal class WorkspaceTreeChildCache
    {
        internal WorkspaceTreeChildCache(WorkspaceTreeNode root, MountPoint mount)
        {
            mParentMount = mount;
            mChildCache = BuildChildCache(root);
        }

        internal WorkspaceTreeNode GetWorkspaceTreeNode(TreeNode child)
        {
            WorkspaceTreeNode result;
            // A tree child with no matching key yields null, the same as having no workspace
            // counterpart.
            if (mChildCache.TryGetValue(GetKey(child), out result))
                return result;

            return null;
        }

        internal void FreeCache()
        {
            mChildCache.Clear();
            mChildCache = null;
        }

        Dictionary<object, WorkspaceTreeNode> BuildChildCache(WorkspaceTreeNode root)
        {
            Dictionary<object, WorkspaceTreeNode> result =
                new Dictionary<object, WorkspaceTreeNode>();

            if (root == null)
                return result;

            if (!root.HasChildren)
                return result;

            foreach (WorkspaceTreeNode child in root.Children)
            {
                if (!IsValidChildForTargetRep(child))
                    continue;

                // Children with the same key overwrite each other, so the last one in Children
                // wins.
                result[GetKey(child)] = child;
            }

            return result;
        }

        bool IsValidChildForTargetRep(WorkspaceTreeNode child)
        {
            if (child.RepSpec.Equals(mParentMount.RepSpec))
                return true;

            return XlinkWorkspaceTreeNode.IsXlinkWkNode(child) ||
                   TransformedWorkspaceTreeNode.IsTransformedNode(child);
        }

        object GetKey(WorkspaceTreeNode node)
        {
            object id = GetItemId(node);

            if (!TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return id;

            return GetKeyForTransformedNode(
                TransformedWorkspaceTreeNode.GetTransformedMountId(node), id);
        }

        object GetKey(TreeNode node)
        {
            object id = node.ItemId;

            if (!TransformedTreeNode.IsTransformedNode(node))
                return id;

            return GetKeyForTransformedNode(
                TransformedTreeNode.GetTransformedMountId(node), id);
        }

        object GetItemId(WorkspaceTreeNode node)
        {
            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return node.RevInfo.ItemId;

            return XlinkWorkspaceTreeNode.GetXlink(node).GUID;
        }

        /// <summary>
        /// A transformed node from the parent's own mount keeps the plain id, so it shares keys
        /// with normal nodes. From another mount, the key is a string concatenation: a mount string
        /// "m1" with id 42 gives "m142".
        /// </summary>
        object GetKeyForTransformedNode(MountPointId trMountId, object id)
        {
            if (trMountId.Equals(mParentMount.Id))
                return id;

            return MountPointIdParser.GetString(trMountId) + id;
        }

        Dictionary<object, WorkspaceTreeNode> mChildCache;
        MountPoint mParentMount;
    }
}
