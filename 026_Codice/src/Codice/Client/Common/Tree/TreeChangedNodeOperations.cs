using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;

namespace Codice.Client.Common.Tree
{
    /// <summary>
    /// Utility class to perform actions on TreeChangedNodes.
    /// </summary>
    public static class TreeChangedNodeOperations
    {
        /// <summary>
        /// Converts a changed node into a normal node. If it node is moved it converts the moved nodes into a normal 
        /// node, by removing the node from its parent and replacing it in the node tree with the new normal node.
        /// </summary>
        /// <param name="node"> The node to transform. </param>
        /// <param name="parentNode"> Parent of the node, to be able update the parents children with the new node. </param>
        /// <returns> The new normal node. </returns>
        public static TreeChangedNode ConvertToNormal(
            TreeChangedNode node,
            TreeChangedNode parentNode)
        {
            // A node that is not moved keeps its identity, so references held by callers stay
            // valid.
            if (!node.Moved)
            {
                node.Status = TreeNodeStatus.Normal;
                return node;
            }

            // A moved node is replaced by a new object, so parentNode must be its real parent.
            // Callers must use the returned node, not the one they passed in.
            parentNode.RemoveChild(node);
            // The cast throws unless a moved node is a TreeMovedNode, and the converter also
            // throws unless it is the move destination.
            node = TreeMovedNodeConverter.ConvertMovedToNormalChangedNode((TreeMovedNode)node);
            parentNode.AddChild(node);
            return node;
        }

        /// <summary>
        /// Determines if this node should be checked out or not. If the node has any child that is added, deleted, 
        /// moved or copied true will be returned.
        /// </summary>
        /// <param name="node"> Node to check if it needs to be checked out. </param>
        /// <returns> True if the node needs to be checked out false otherwise. </returns>
        public static bool NeedCheckout(TreeChangedNode node)
        {
            if (!node.HasChildren)
                return false;

            // Only direct children are checked, so changes deeper in the tree do not count. The
            // foreach cast requires every child to be a TreeChangedNode.
            foreach (TreeChangedNode child in node.Children)
            {
                if (child.Added || child.Deleted || child.Moved || child.Copied)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
