/*
 * Converts plain tree nodes into changed nodes and builds the linked source and destination nodes
 * of a move. Name, revision, protection, xlink, check-in data and children are copied as needed.
 * ConvertToChanged also swaps the new node into the parent in place of the old one.
 */
using Codice.Client.Commands.Tree;
using Codice.Client.Common.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin.TreeOperations
{
    public static class ChangedNodeConverter
    {
        public static TreeChangedNode ConvertToChanged(
            TreeChangedNode parent, TreeNode node)
        {
            // Children are copied into the new node, so the whole subtree moves over with it.
            TreeChangedNode newNode = BuildTreeChangedNode(node);

            // Without a parent, the converted node is returned detached.
            if (parent == null)
                return newNode;

            parent.RemoveChild(node);
            parent.AddChildWithoutChecks(newNode);

            return newNode;
        }

        public static TreeChangedNode BuildTreeChangedNode(TreeNode node)
        {
            TreeChangedNode result = new TreeChangedNode(
                node.Name, node.RevInfo, TreeNodeStatus.Normal);

            result.ItemFSProtection = node.ItemFSProtection;

            if (XlinkTreeNode.IsXlinkNode(node))
                result.Xlink = XlinkTreeNode.GetXlink(node);

            result.CheckinData = BuildCheckinData(node.RevInfo);

            NodeChildrenCopier.CopyChildren(node, result);

            return result;
        }

        public static void BuildMovedNodes(
            TreeChangedNode srcNode, string dstName,
            out TreeMovedNode srcMvNode, out TreeMovedNode dstMvNode)
        {
            // Both halves share the revision. The source keeps the old name and the destination
            // takes the new one, and each references the other so that either half can find its
            // counterpart.
            srcMvNode = new TreeMovedNode(
                srcNode.Name, srcNode.RevInfo, TreeNodeStatus.MovedSrc);

            dstMvNode = new TreeMovedNode(
                dstName, srcNode.RevInfo, TreeNodeStatus.MovedDst);

            srcMvNode.SetMoveReference(dstMvNode);
            dstMvNode.SetMoveReference(srcMvNode);

            // Checkout state, replacement, check-in data and children go only to the destination,
            // where the item now lives; the source half carries none of them.
            if (srcNode.CheckedOut)
                dstMvNode.CheckedOut = true;

            if (srcNode.Replaced)
                dstMvNode.SetAsReplaced(srcNode.ReplacedRevInfo);

            dstMvNode.CheckinData = srcNode.CheckinData;

            NodeChildrenCopier.CopyChildren(srcNode, dstMvNode);
        }

        static CheckinItemData BuildCheckinData(RevisionInfo revInfo)
        {
            CheckinItemData ciData = new CheckinItemData();

            // A missing revision yields empty check-in data, whose null hash later stops the
            // same-data filter from matching.
            if (revInfo == null)
                return ciData;

            ciData.Hash = revInfo.Hash;
            ciData.Size = revInfo.Size;
            ciData.Type = revInfo.Type;
            ciData.ItemFSProtection = -1;
            return ciData;
        }
    }
}
