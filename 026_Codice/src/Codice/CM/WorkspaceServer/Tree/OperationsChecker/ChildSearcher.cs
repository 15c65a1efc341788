/*
 * Linear searches over a node's direct children. Each returns the first match, or null when
 * nothing matches or the node has no children. The variants differ only in the key: a name
 * compared through PathHelper.IsSameName, a name compared with exact case-sensitive equality, or
 * an item id resolved for each child by NodeItemIdResolver.
 */
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal static class ChildSearcher
    {
        internal static WorkspaceTreeNode GetChildByName(WorkspaceTreeNode node, string name)
        {
            if (!node.HasChildren)
                return null;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                if (PathHelper.IsSameName(child.Name, name))
                    return child;
            }
            return null;
        }

        internal static WorkspaceTreeNode GetChildByNameWithSameCase(WorkspaceTreeNode node, string name)
        {
            if (!node.HasChildren)
                return null;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                if (child.Name == name)
                    return child;
            }
            return null;
        }

        internal static WorkspaceTreeNode GetChildByItem(WorkspaceTreeNode node, object itemId)
        {
            if (!node.HasChildren)
                return null;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                // Equals is called on the argument, so itemId must not be null. Xlink children
                // match on their xlink GUID, not their revision item id.
                if (itemId.Equals(NodeItemIdResolver.GetChildItemId(child)))
                    return child;
            }
            return null;
        }
    }
}
