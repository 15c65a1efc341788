using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;

namespace Codice.Client.Common.Tree
{
    /// <summary>
    /// Provides the functionality to convert a moved node to other node types.
    /// </summary>
    public static class TreeMovedNodeConverter
    {
        /// <summary>
        /// Converts a TreeMovedNode to a TreeChangedNode of status normal, copying the children of the moved node into 
        /// the normal node. The given TreeMovedNode must be the destination node (src nodes only represent the source
        /// revision of the move).
        /// </summary>
        /// <param name="moved"> The moved node to convert into a normal kind of node. </param>
        /// <returns> A normal node based on the given move destination TreeMovedNode. </returns>
        public static TreeChangedNode ConvertMovedToNormalChangedNode(
            TreeMovedNode moved)
        {
            // A move source only holds the revision before the move, so it cannot become the
            // normal node that keeps the children.
            if (!moved.MovedDst)
                throw new System.NotSupportedException("The node must be the move destination.");

            var result = new TreeChangedNode(moved.Name, moved.RevInfo, TreeNodeStatus.Normal);
            // A replaced destination becomes Copied rather than Normal, so the replacement is not
            // lost.
            if (moved.Replaced)
            {
                result.Status = TreeNodeStatus.Copied;
                result.SetAsReplaced(moved.ReplacedRevInfo);
            }

            result.ItemFSProtection = moved.ItemFSProtection;
            // The replaced FS protection is copied whether or not the node is replaced.
            result.SetAsReplacedFsProtection(moved.ReplacedFsProtection);
            result.CheckedOut = moved.CheckedOut;
            result.CheckinData = moved.CheckinData;

            // The result is a new node and has no children yet, so the copier's empty-target rule
            // is met.
            NodeChildrenCopier.CopyChildren(moved, result);
            return result;
        }

        /// <summary>
        /// Creates two moved nodes based on a single tree changed node. The first one (src) contains the revision info
        /// for the moved node before the move and the second one (dst) contains the revision info for the moved node
        /// after the move. Children of the original node will be copied into the dst.
        /// </summary>
        /// <param name="node"> Node to base these moved nodes on. </param>
        /// <param name="src"> Moved node with revision info for the node before the move. </param>
        /// <param name="dst"> Moved node with revision info for the node after the move. </param>
        public static void CreateMovedNodesFromChangedNode(
            TreeChangedNode node,
            out TreeMovedNode src,
            out TreeMovedNode dst)
        {
            CreateMovedNodesFromChangedNode(node, node.Name, out src, out dst);
        }

        /// <summary>
        /// Creates two moved nodes based on a single tree changed node. The first one (src) contains the revision info
        /// for the moved node before the move and the second one (dst) contains the revision info for the moved node
        /// after the move. Children of the original node will be copied into the dst. The destination node will be
        /// named using the given dstName.
        /// </summary>
        /// <param name="node"> Node to base these moved nodes on. </param>
        /// <param name="dstName"> Name of the destination name (move). </param>
        /// <param name="src"> Moved node with revision info for the node before the move. </param>
        /// <param name="dst"> Moved node with revision info for the node after the move. </param>
        public static void CreateMovedNodesFromChangedNode(
            TreeChangedNode node,
            string dstName,
            out TreeMovedNode src,
            out TreeMovedNode dst)
        {
            // Both nodes start with the current revision info; the source is moved back to the
            // replaced revision below if the node is replaced.
            src = new TreeMovedNode(node.Name, node.RevInfo, TreeNodeStatus.MovedSrc);
            dst = new TreeMovedNode(dstName, node.RevInfo, TreeNodeStatus.MovedDst);

            // Each node points at the other, so either end of the move can find its counterpart.
            src.SetMoveReference(dst);
            dst.SetMoveReference(src);

            dst.CheckedOut = node.CheckedOut;
            dst.CheckinData = node.CheckinData;
            dst.ItemFSProtection = node.ItemFSProtection;
            dst.SetAsReplacedFsProtection(node.ReplacedFsProtection);
            if (node.Replaced)
            {
                dst.SetAsReplaced(node.ReplacedRevInfo);
                // When the node was replaced, the source shows the revision before the replacement
                // and the destination keeps the current one.
                src.UpdateRevisionInfo(node.ReplacedRevInfo);
            }

            // Children go only to the destination; the source stays childless. dst is new, so the
            // copier does not throw.
            NodeChildrenCopier.CopyChildren(node, dst);
        }
    }
}
