/*
 * Chooses the key that identifies a workspace node. Ordinary nodes use their revision item id and
 * xlink nodes use their xlink GUID. GetItemId treats an xlink node that is itself the subtree root
 * like an ordinary node, and GetRootItemId always uses the revision item id.
 */
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal static class NodeItemIdResolver
    {
        internal static object GetItemId(WorkspaceTreeNode node, SubtreeInfo subtree)
        {
            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return node.RevInfo.ItemId;

            if (node == subtree.Root)
                return node.RevInfo.ItemId;

            ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(node);
            return xlink.GUID;
        }

        internal static object GetRootItemId(WorkspaceTreeNode node)
        {
            return node.RevInfo.ItemId;
        }

        internal static object GetChildItemId(WorkspaceTreeNode node)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
            {
                ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(node);
                return xlink.GUID;
            }

            return node.RevInfo.ItemId;
        }
    }
}
