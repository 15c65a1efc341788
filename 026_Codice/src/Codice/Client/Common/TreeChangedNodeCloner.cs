/*
 * Deep-copies a tree of changed nodes, keeping the moved-node subtype and each node's flags. While
 * recursing it tracks the mount point each node belongs to, changing it at xlinked and transformed
 * nodes, and registers every moved node with the builder for its mount. Moved references are
 * resolved once, after the whole copy is built.
 */
namespace Codice.Client.Common
{
    using Codice.Client.Commands;
    using Codice.Client.Commands.Mount;
    using Codice.Client.Commands.Tree;
    using Codice.CM.Common.Serialization;

    public class TreeChangedNodeCloner
    {
        /// <summary>
        /// Copies one node without its children; CheckinData is copied only by the tree clone. The
        /// transformed and replaced states are set through their setters only when the source node
        /// has them.
        /// </summary>
        public static TreeChangedNode CloneNode(TreeChangedNode node)
        {
            TreeChangedNode newNode;

            if (node is TreeMovedNode)
            {
                newNode = new TreeMovedNode(node.Name, node.RevInfo, node.Status);
            }
            else
            {
                newNode = new TreeChangedNode(node.Name, node.RevInfo, node.Status);
            }

            newNode.CheckedOut = node.CheckedOut;
            newNode.Xlink = node.Xlink;
            newNode.ItemFSProtection = node.ItemFSProtection;
            newNode.SetAsReplacedFsProtection(node.ReplacedFsProtection);

            if (node.IsTransformed)
                newNode.SetAsTransformed(node.TransformedMountId);

            if (node.Replaced)
                newNode.SetAsReplaced(node.ReplacedRevInfo);

            return newNode;
        }

        public static TreeChangedNode CloneTree(TreeChangedNode tree)
        {
            return CloneTree(tree, MountPointId.WORKSPACE_ROOT);
        }

        static TreeChangedNode CloneTree(TreeChangedNode tree, MountPointId rootMountId)
        {
            MovedReferencesBuilders movedReferencesBuilders = 
                new MovedReferencesBuilders();

            TreeChangedNode result = CloneTree(rootMountId, tree,
                movedReferencesBuilders);

            // Runs only after every moved node in the new tree has been registered, so each
            // builder has its whole mount.
            movedReferencesBuilders.ResolveMoveReferences();
            return result;
        }

        /// <summary>
        /// A transformed node's mount id overrides one derived from an xlink, because that check
        /// comes second. Children are cloned with this node's mount id, so an xlink or transform
        /// applies to the whole subtree below it.
        /// </summary>
        static TreeChangedNode CloneTree(MountPointId mountId, TreeChangedNode node,
            MovedReferencesBuilders refBuilders)
        {
            TreeChangedNode newNode = CloneNode(node);
            newNode.CheckinData = node.CheckinData;

            if (node.Xlinked)
                mountId = MountPointId.BuildForXlink(node.Xlink.GUID, mountId);

            if (node.IsTransformed)
                mountId = node.TransformedMountId;

            if (node.Moved)
                refBuilders.GetMovedReferencesBuilder(mountId).
                    CheckChangedNode(newNode);

            if (!node.HasChildren)
                return newNode;

            foreach (TreeChangedNode child in node.Children)
                newNode.AddChildWithoutChecks(CloneTree(mountId, child, refBuilders));

            return newNode;
        }
    }
}
