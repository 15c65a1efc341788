using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;

namespace Codice.Client.Common.Tree
{
    /// <summary>
    /// Static class to copy the children of a node into a node of type TreeChangedNode.
    /// </summary>
    public static class NodeChildrenCopier
    {
        /// <summary>
        /// Copies the children of the source node into the target node. The target node must not have any children.
        /// </summary>
        /// <param name="sourceNode"> Node to get the children from. </param>
        /// <param name="targetNode"> Node to which the children will be copied. </param>
        public static void CopyChildren(
            TreeNode sourceNode,
            TreeChangedNode targetNode)
        {
            // Returning before the target check means a source with no children never throws, even
            // when the target already has children.
            if (!sourceNode.HasChildren)
                return;

            if (targetNode.HasChildren)
                throw new System.NotSupportedException("The target node cannot have any children");

            foreach (TreeNode child in sourceNode.Children)
            {
                // The cast picks the AddChildWithoutChecks overload for TreeChangedNode children;
                // any other node type takes the TreeNode overload. No check for duplicates is
                // made.
                var childChangedNode = child as TreeChangedNode;
                if (childChangedNode == null)
                    targetNode.AddChildWithoutChecks(child);
                else
                    targetNode.AddChildWithoutChecks(childChangedNode);
            }
        }
    }
}
