/*
 * Builds a node's path by joining names from the tree root down, so the result is absolute only
 * when the root's name holds the full path.
 */
using System.IO;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Update
{
    internal static class WorkspaceTreeNodePathResolver
    {
        internal static string GetNodeFullPath(WorkspaceTreeNode node)
        {
            // The null check lives only here; GetNodePath expects a node.
            if (node == null)
                return null;

            return GetNodePath(node);
        }

        internal static string GetNodePath(WorkspaceTreeNode node)
        {
            if (node.Parent == null)
                return node.Name;

            return Path.Combine(GetNodePath(node.Parent), node.Name);
        }
    }
}
