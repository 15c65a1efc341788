/*
 * A tree node that also carries the mount point id it was transformed into, with static helpers
 * that test for this on any TreeNode.
 */
using Codice.CM.Common.Tree;

using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Tree
{
    public class TransformedTreeNode : TreeNode
    {
        /// <summary>
        /// Copies the name, revision info and protection from node, then calls
        /// TreeNode.ProtectedSetChildren with the new node and the source node.
        /// </summary>
        public TransformedTreeNode(
            MountPointId transformedMountId,
            TreeNode node)
            : this(
                transformedMountId,
                node.Name,
                node.RevInfo,
                node.ItemFSProtection)
        {
            TreeNode.ProtectedSetChildren(this, node, false);
        }

        public TransformedTreeNode(
            MountPointId transformedMountId,
            string name,
            Codice.CM.Common.RevisionInfo revInfo,
            int itemfsprot)
            : base(name, revInfo, itemfsprot)
        {
            mTransformedMountId = transformedMountId;
        }

        public MountPointId TransformedMountId
        {
            get { return mTransformedMountId; }
        }

        public static bool IsTransformedNode(TreeNode node)
        {
            return node is TransformedTreeNode;
        }

        /// <summary>
        /// Returns null for any node that is not a TransformedTreeNode, so callers need not test
        /// the type first.
        /// </summary>
        public static MountPointId GetTransformedMountId(TreeNode node)
        {
            if (!(node is TransformedTreeNode))
                return null;

            return ((TransformedTreeNode)node).TransformedMountId;
        }

        MountPointId mTransformedMountId;
    }
}
