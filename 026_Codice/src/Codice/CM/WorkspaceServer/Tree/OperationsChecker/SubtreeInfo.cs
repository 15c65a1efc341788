/*
 * Pairs a subtree's root node with the cm path where it sits. The root can be replaced by a
 * changed copy, and the path can be rewritten after a move.
 */
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal class SubtreeInfo
    {
        internal SubtreeInfo(string rootCmPath, WorkspaceTreeNode subTree)
        {
            mRoot = subTree;
            mCmPath = rootCmPath;
        }

        internal WorkspaceTreeNode Root { get { return mRoot; } }

        internal string CmPath { get { return mCmPath; } }

        internal bool IsRootPath(string cmPath)
        {
            return PathHelper.IsSamePath(mCmPath, cmPath, '/');
        }

        internal bool IsRootItem(object itemId)
        {
            return itemId.Equals(NodeItemIdResolver.GetRootItemId(mRoot));
        }

        internal void UpdateSubTree(WorkspaceTreeNode changedSubTree)
        {
            mRoot = changedSubTree;
        }

        internal string GetSubTreePath(string cmPath)
        {
            // Assumes cmPath starts with the root path: for root '/src' and '/src/a/b' it returns
            // '/a/b'.
            return cmPath.Substring(mCmPath.Length);
        }

        internal bool ApplyMove(string srcCmPath, string dstCmPath)
        {
            if (!WorkspacePath.InCmPath(mCmPath, srcCmPath))
                return false;

            // Example: root '/a/b/c' with a move of '/a' to '/x' becomes '/x' + '/b/c' = '/x/b/c'.
            mCmPath = dstCmPath + mCmPath.Substring(srcCmPath.Length);
            return true;
        }

        WorkspaceTreeNode mRoot;
        string mCmPath;
    }
}
