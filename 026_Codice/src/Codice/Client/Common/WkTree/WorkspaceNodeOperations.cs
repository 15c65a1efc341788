using System;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Common.WkTree
{
    /// <summary>
    /// Utility class to perform different operations over Workspace nodes.
    /// </summary>
    public static class WorkspaceNodeOperations
    {
        /// <summary>
        /// Retrieves the child of the given node with the given name, if any.
        /// </summary>
        /// <param name="node"> Node to find the child from. </param>
        /// <param name="name"> Node name to look for. </param>
        /// <returns> A node with name and the parent specified as input parameters if any, null otherwise. </returns>
        public static WorkspaceTreeNode GetChild(
            WorkspaceTreeNode node,
            string name)
        {
            // A node without children returns null instead of iterating.
            if (!node.HasChildren)
                return null;

            foreach (WorkspaceTreeNode children in node.Children)
            {
                // Names are compared with the path rules of PathHelper, which may ignore case.
                if (PathHelper.IsSameName(children.Name, name))
                    return children;
            }

            return null;
        }

        /// <summary>
        /// Adds a child to a given node, initializing the children collection of the parent node if that was not done.
        /// </summary>
        /// <param name="node"> The node to get a new child. </param>
        /// <param name="child"> The child to add. </param>
        public static void AddChild(WorkspaceTreeNode node, WorkspaceTreeNode child)
        {
            // The children collection is created lazily, so a new parent can receive its first
            // child.
            CmAssert.AssertIsNotNull(child);

            if (node.Children == null)
                node.InitChildren();

            WorkspaceTreeNode.Dir.AddChild(node, child);
        }

        /// <summary>
        /// Removes if the node has it a given child, by looking for its name.
        /// </summary>
        /// <param name="node"> Node to remove the child from. </param>
        /// <param name="name"> Name of the node to remove. </param>
        public static void RemoveChild(WorkspaceTreeNode node, string name)
        {
            // The parent must already have children; removing from a childless node fails the
            // assertion.
            CmAssert.AssertIsNotNull(node.Children);

            WorkspaceTreeNode.Dir.RemoveChildByName(
                node, name, PathHelper.GetPathComparer());
        }

        /// <summary>
        /// Moves a node, replacing it as a child of a new dstNode, updating the path with the new name. Both the previous
        /// parent node and the new parent node must exist (not null) in order to perform the move.
        /// </summary>
        /// <param name="node"> Node to be moved. </param>
        /// <param name="dstParent"> New parent node to where the node will be moved. </param>
        /// <param name="dstName"> New name for the moved node. </param>
        public static void Move(WorkspaceTreeNode node, WorkspaceTreeNode dstParent, string dstName)
        {
            // The node is detached under its old name before the rename, because the removal looks
            // the child up by name. Renaming first would miss it.
            RemoveChild(node.Parent, node.Name);
            WorkspaceTreeNode.Update.UpdateName(node, dstName);
            AddChild(dstParent, node);
        }

        /// <summary>
        /// Determines the path of this node like a filepath in the tree via recuctive calls to the parents paths. 
        /// It uses '/' as path separator.
        /// </summary>
        /// <param name="node"> Node to get the path of. </param>
        /// <returns> String with the path of the node in the tree, composed of path element names. </returns>
        public static string GetCmPath(WorkspaceTreeNode node)
        {
            // For example, a node b under a under the root gives "/a/b", because the root path "/"
            // already ends with the separator.
            return GetPath(node, "/", '/');
        }

        /// <summary>
        /// Gets the complete path of this node via a recursive search of the parents paths with the given name separator.
        /// </summary>
        /// <param name="node"> Node to get the path of. </param>
        /// <param name="wkPath"> The path used in the workspace to use as root of the node. </param>
        /// <param name="wkPathSep"> Workspace path separator. </param>
        /// <returns> A path with all node names separated by the given separator. </returns>
        public static string GetPath(
            WorkspaceTreeNode node,
            string wkPath,
            char wkPathSep)
        {
            // The root maps to the workspace path itself.
            if (node.Parent == null)
                return wkPath;

            string path = GetPath(node.Parent, wkPath, wkPathSep);
            // Avoids a doubled separator only right under the root. For example, "C:\wk\" plus "f"
            // gives "C:\wk\f".
            if (path == wkPath && PathHelper.EndsWithSeparator(path, wkPathSep))
                return path + node.Name;

            return path + wkPathSep + node.Name;
        }

        /// <summary>
        /// Moves all children from a node to another, adding all children to the destination parent node and updating the 
        /// tree path to match the new path.
        /// </summary>
        /// <param name="srcNode"> Source node to get the children from. </param>
        /// <param name="dstNode"> Destination node of the children. </param>
        public static void MoveChildren(WorkspaceTreeNode srcNode, WorkspaceTreeNode dstNode)
        {
            if (!srcNode.HasChildren)
                return;

            // Children are added to dstNode while srcNode's own list is left unchanged.
            foreach (WorkspaceTreeNode child in srcNode.Children)
                AddChild(dstNode, child);
        }

        /// <summary>
        /// Replaces a child with a new child in the parent of the old child.
        /// </summary>
        /// <param name="oldChild"> The child to replace. </param>
        /// <param name="newChild"> The new child. </param>
        public static void ReplaceChild(WorkspaceTreeNode oldChild, WorkspaceTreeNode newChild)
        {
            // oldChild must have a parent, because it is replaced inside that parent's list.
            WorkspaceTreeNode parent = oldChild.Parent;
            WorkspaceTreeNode.Dir.ReplaceChild(parent, oldChild, newChild);
        }
    }
}
