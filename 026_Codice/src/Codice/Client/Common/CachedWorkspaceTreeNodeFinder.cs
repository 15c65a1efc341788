/*
 * Indexes the immediate children of a workspace tree node by name, and FindChild answers only from
 * that index. ClearCache drops the whole dictionary, after which GetFromCache sees null and every
 * lookup returns null until a new finder is built.
 */
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.CM.Common.Tree;

namespace Codice.Client.Common
{
    public class CachedWorkspaceTreeNodeFinder : ICachedTreeNodeFinder
    {
        public CachedWorkspaceTreeNodeFinder(WorkspaceTreeNode rootNodeToCache)
        {
            mChildCache = new System.Collections.Generic.Dictionary<string, WorkspaceTreeNode>();
            CacheTree(rootNodeToCache);
        }

        public WorkspaceTreeNode FindChild(string childNameToFind)
        {
            WorkspaceTreeNode cachedNode = GetFromCache(childNameToFind);
            if (cachedNode != null)
                return cachedNode;

            // A miss is not resolved any other way: callers get null both for an unknown name and
            // after clearing.
            return null;
        }

        public void ClearCache()
        {
            mChildCache = null;
        }

        WorkspaceTreeNode GetFromCache(string childToFind)
        {
            if (mChildCache == null)
                return null;

            WorkspaceTreeNode result;
            if (mChildCache.TryGetValue(childToFind, out result))
                return result;

            return null;
        }

        void CacheTree(WorkspaceTreeNode rootNode)
        {
            // Unlike the changed-tree finder, no children are filtered out here.
            if (!rootNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in rootNode.Children)
            {
                CacheNode(child);
            }
        }

        void CacheNode(WorkspaceTreeNode node)
        {
            // A later child with the same name overwrites an earlier one.
            mChildCache[node.Name] = node;
        }

        System.Collections.Generic.Dictionary<string, WorkspaceTreeNode> mChildCache = null;
    }
}
