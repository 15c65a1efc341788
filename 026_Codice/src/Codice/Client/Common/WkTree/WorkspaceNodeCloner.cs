using Codice.Client.Commands.WkTree;

namespace Codice.Client.Common.WkTree
{
    /// <summary>
    /// Provides different functionality to clone workspace nodes.
    /// </summary>
    public static class WorkspaceNodeCloner
    {
        /// <summary>
        /// Clones a given node with a new name. The cloned node has no parent but will contain clones of the first 
        /// level child nodes. A node can be a transform or an xlink node or a standard node type.
        /// </summary>
        /// <param name="node"> Node to copy information and first level child node of. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> A node with a new name, no parent and a first level clone of children nodes. </returns>
        public static WorkspaceTreeNode GetClonedNodeWithFirstLevelChildren(
            WorkspaceTreeNode node,
            string name)
        {
            // The xlink or transformed type is kept for the top node and for each child, because
            // both go through CloneNode.
            var result = CloneNode(node, name);

            if (!node.HasChildren)
                return result;

            // The child list is sized once from the known count, since exactly that many children
            // are added.
            result.InitChildrenWithKnownSize(node.ChildrenCount);
            foreach (WorkspaceTreeNode child in node.Children)
            {
                // Children are cloned without their own children, so grandchildren are dropped.
                WorkspaceTreeNode childClone = CloneNode(child, child.Name);
                // Raw.AddChild sets the clone as parent, leaving the source tree unchanged.
                WorkspaceTreeNode.Raw.AddChild(result, childClone);
            }

            return result;
        }

        /// <summary>
        /// Creates a complete copy, including all childs of the given node. The name of the cloned node will be the one
        /// specified by the name paramenter. See CloneNode.
        /// </summary>
        /// <param name="node"> Node to get the information from. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> The cloned node with the children, no parent and the new name. </returns>
        public static WorkspaceTreeNode CloneTree(
            WorkspaceTreeNode node,
            string name)
        {
            var result = CloneNode(node, name);

            if (!node.HasChildren)
                return result;

            result.InitChildrenWithKnownSize(node.ChildrenCount);
            foreach (WorkspaceTreeNode child in node.Children)
            {
                // Recursion copies the whole subtree; its depth grows with the depth of the tree.
                WorkspaceTreeNode childClone = CloneTree(child, child.Name);
                WorkspaceTreeNode.Raw.AddChild(result, childClone);
            }

            return result;
        }

        /// <summary>
        /// Clones a given node with a new name. The cloned node has no parent and no children. A node can be a 
        /// transform or an xlink node or a standard node type.
        /// </summary>
        /// <param name="node"> Node to copy information from. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> A node with the new name, no parent and no children. </returns>
        public static WorkspaceTreeNode CloneNode(
            WorkspaceTreeNode node,
            string name)
        {
            // Xlink is tested before transformed, so a node that passes both checks is cloned as
            // an xlink.
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return CloneXlinkNode((XlinkWorkspaceTreeNode)node, name);

            if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return CLoneTransformedNode((TransformedWorkspaceTreeNode)node, name);

            return CloneStandardNode(node, name);
        }

        /// <summary>
        /// Clones the given xlink node with a new name. The source node can have children but they won't be cloned. 
        /// The cloned node will have no parent and no children.
        /// </summary>
        /// <param name="node"> Node to copy information from. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> The cloned node with the new name, no parent and no children. </returns>
        private static XlinkWorkspaceTreeNode CloneXlinkNode(
            XlinkWorkspaceTreeNode node,
            string name)
        {
            // FileIndex is copied, unlike in the builder, which always sets NO_FILE_INDEX.
            return new XlinkWorkspaceTreeNode(
                node.RepSpec, node.RevInfo, node.LocalInfo, name, node.ItemFsProtection, node.Xlink, node.FileIndex);
        }

        /// <summary>
        /// Clones the given transformed node with a new name. The source node can have children but they won't be 
        /// cloned. The cloned node will have no parent and no children.
        /// </summary>
        /// <param name="node"> Node to copy information from. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> The cloned node with the new name, no parent and no children. </returns>
        private static TransformedWorkspaceTreeNode CLoneTransformedNode(
            TransformedWorkspaceTreeNode node,
            string name)
        {
            return new TransformedWorkspaceTreeNode(
                node.RepSpec, node.RevInfo, node.LocalInfo, name, node.ItemFsProtection, node.TransformedMountId,
                node.FileIndex);
        }

        /// <summary>
        /// Clones the given standard node with a new name. The source node can have children but they won't be 
        /// cloned. The cloned node will have no parent and no children.
        /// </summary>
        /// <param name="node"> Node to copy information from. </param>
        /// <param name="name"> Name of the cloned node. </param>
        /// <returns> The cloned node with the new name, no parent and no children. </returns>
        private static WorkspaceTreeNode CloneStandardNode(
            WorkspaceTreeNode node,
            string name)
        {
            return new WorkspaceTreeNode(
                node.RepSpec, node.RevInfo, node.LocalInfo, name, node.ItemFsProtection, node.FileIndex);
        }
    }
}
