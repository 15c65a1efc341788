/*
 * Maps node paths to workspace tree nodes, with every read and write done under one lock object.
 * An unknown path returns null. Clean swaps in a new dictionary instead of clearing the old one.
 */
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceTreeNodeCache
    {
        internal WorkspaceTreeNode GetWorkspaceTreeNode(string nodePath)
        {
            lock (mSyncLock)
            {
                WorkspaceTreeNode result;
                if (mTreeNodes.TryGetValue(nodePath, out result))
                    return result;

                return null;
            }
        }

        internal void SaveWorkspaceTreeNode(string nodePath, WorkspaceTreeNode node)
        {
            lock (mSyncLock)
            {
                // Saving under a path that already exists overwrites the previous node.
                mTreeNodes[nodePath] = node;
            }
        }

        internal void Clean()
        {
            lock (mSyncLock)
            {
                mTreeNodes = new Dictionary<string, WorkspaceTreeNode>();
            }
        }

        Dictionary<string, WorkspaceTreeNode> mTreeNodes =
            new Dictionary<string, WorkspaceTreeNode>();
        object mSyncLock = new object();
    }
}
