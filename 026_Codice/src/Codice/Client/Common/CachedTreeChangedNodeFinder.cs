/*
 * Indexes the direct children of one changed-tree node by name, so a child can be found without
 * scanning the children. The index is filled once in the constructor and ClearCache empties it.
 * Nothing refills it afterwards, so every lookup after clearing returns null.
 */
using Codice.Client.Commands.Tree;
using Codice.CM.Common.Tree;

namespace Codice.Client.Common
{
    public class CachedTreeChangedNodeFinder : ICachedTreeNodeFinder
    {
        public CachedTreeChangedNodeFinder(TreeChangedNode rootNode)
        {
            mChildCache = new System.Collections.Generic.Dictionary<string, TreeChangedNode>();
            CacheTree(rootNode);
        }

        public void ClearCache()
        {
            mChildCache.Clear();
        }

        public TreeChangedNode FindChildByName(TreeNode childToFind)
        {
            TreeChangedNode result;
            if (!mChildCache.TryGetValue(childToFind.Name, out result))
                return null;

            return result;
        }

        void CacheTree(TreeNode rootNode)
        {
            // Only one level is cached; grandchildren are never visited.
            if (rootNode.Children == null || rootNode.ChildrenCount == 0)
                return; 

            foreach (TreeNode child in rootNode.Children)                
            {
                TreeChangedNode childNode = (TreeChangedNode)child;

                // avoid deleted nodes with existing objects
                if (childNode.Deleted || childNode.MovedSrc)
                    continue;

                CacheNode(childNode);
            }
        }

        void CacheNode(TreeChangedNode node)
        {
            // Indexer assignment rather than Add, so when two kept children share a name the later
            // one wins instead of throwing.
            mChildCache[node.Name] = node;
        }

        System.Collections.Generic.Dictionary<string, TreeChangedNode> mChildCache = null;
    }
}
