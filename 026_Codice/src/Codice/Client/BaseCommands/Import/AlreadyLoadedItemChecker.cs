/*
 * Keeps a set of item ids that count as already loaded. The set is seeded from every node of an
 * optional tree, and callers can add more ids later. The dictionary acts as a set: only its keys
 * matter and every value is null, so adding an id twice is harmless.
 */
using System.Collections.Generic;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Import
{
    public class AlreadyLoadedItemChecker
    {
        public AlreadyLoadedItemChecker(TreeNode tree)
        {
            // A null tree leaves the cache empty, so every lookup returns false until ids are
            // added.
            if (tree == null)
                return;

            InitializeItemsCache(tree);
        }

        public bool IsItemAlreadyLoaded(object itemId)
        {
            return mItemIdCache.ContainsKey(itemId);
        }

        public void AddItemAlreadyLoaded(object itemId)
        {
            mItemIdCache[itemId] = null;
        }

        void InitializeItemsCache(TreeNode tree)
        {
            // An explicit stack walks the tree without recursion, so a deep tree cannot overflow
            // the call stack.
            Stack<TreeNode> nodes = new Stack<TreeNode>();
            nodes.Push(tree);

            while (nodes.Count > 0)
            {
                TreeNode node = nodes.Pop();

                mItemIdCache[node.ItemId] = null;

                if (!node.HasChildren)
                    continue;

                foreach (TreeNode child in node.Children)
                    nodes.Push(child);
            }
        }

        Dictionary<object, object> mItemIdCache = new Dictionary<object, object>();
    }
}
