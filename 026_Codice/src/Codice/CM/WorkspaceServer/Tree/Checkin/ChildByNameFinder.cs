/*
 * Scans a workspace node's children in order and returns the first whose name matches under
 * PathHelper.IsSameName, or null for a leaf node or when none matches.
 */
using Codice.Client.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree.Checkin
{
    internal static class ChildByNameFinder
    {
        internal static WorkspaceTreeNode FindChildByName(
            string name, WorkspaceTreeNode node)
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
    }
}
