/*
 * Finds the node for a cm path inside one subtree. It strips the subtree's root path and goes down
 * one name at a time. It returns null when the subtree is null, a level is missing or the path
 * leaves the subtree. A transformed node is always outside, and an xlink node is outside unless it
 * is the last level.
 */
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal static class NodeSearcher
    {
        internal static WorkspaceTreeNode GetNode(string cmPath, SubtreeInfo subtree)
        {
            if (subtree == null)
                return null;

            if (PathHelper.IsSamePath(cmPath, subtree.CmPath, '/'))
                return subtree.Root;

            cmPath = subtree.GetSubTreePath(cmPath);
            string[] levels = cmPath.Split(
                new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);

            WorkspaceTreeNode result = subtree.Root;
            for (int i = 0; i < levels.Length; i++)
            {
                result = ChildSearcher.GetChildByName(result, levels[i]);
                if (result == null)
                    return null;
                if (IsChildOutsideSubTree(result, i, levels))
                    return null;
            }
            return result;
        }

        internal static bool IsChildOutsideSubTree(WorkspaceTreeNode child, int childLvl, string[] levels)
        {
            if (TransformedWorkspaceTreeNode.IsTransformedNode(child))
                return true;

            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(child))
                return false;

            // Example: for levels {'lib','x'} with lib an xlink, lib is at i=0 and is not the last
            // level, so the search stops. For levels {'lib'}, the xlink node itself is returned.
            return !IsLastLevel(childLvl, levels);
        }

        static bool IsLastLevel(int currentLvL, string[] levels)
        {
            return currentLvL + 1 == levels.Length;
        }
    }
}
