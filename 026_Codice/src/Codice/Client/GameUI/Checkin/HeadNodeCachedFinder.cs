/*
 * Finds head tree nodes for the items of one mount, resolving by cm path first and building
 * item-id caches only when a path lookup does not confirm the item. Until the caches exist,
 * ContainsItem and GetItemNode walk from the mount root with TreeWalker. The first miss triggers
 * BuildCaches, a breadth-first pass filling node-by-item and parent-by-item maps, after which
 * queries use the maps. UpdateItem and RemoveItem keep the maps in step once built. Ids passed to
 * queries first go through the optional translator, so a locally added item can resolve to the
 * head item it reuses.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public class HeadNodeCachedFinder : IHeadNodeFinder, IHeadNodeFinderUpdater, MergePathResolver.IPathFinder
    {
        /// <summary>
        /// Maps a locally added item id to the id of the head item it stands for, returning false
        /// when there is no mapping.
        /// </summary>
        public interface IReusedLocalAddedItemIdTranslator
        {
            bool TryGetReusedHeadItemId(object localAddedId, out object headItemId);
        }

        public HeadNodeCachedFinder(
            TreeNode mountRootHeadNode,
            IReusedLocalAddedItemIdTranslator reusedTranslator)
        {
            mReusedTranslator = reusedTranslator;

            mMountRootNode = mountRootHeadNode;
        }

        /// <summary>
        /// Both maps are created and cleared together, so checking one of them is enough.
        /// </summary>
        bool AreCachesEnabled { get { return mNodesByItem != null; } }

        /// <summary>
        /// Without caches, a path that resolves to a node with this item id answers true at once.
        /// Otherwise the caches are built, so later calls no longer walk paths.
        /// </summary>
        public bool ContainsItem(
            object itemId,
            string cmPath)
        {
            itemId = GetItemIdToUse(itemId);

            if (AreCachesEnabled)
                return mNodesByItem.ContainsKey(itemId);

            TreeNode node = GetNodeFromPath(cmPath);

            if (IsSameItem(itemId, node))
                return true;

            BuildCaches();

            return mNodesByItem.ContainsKey(itemId);
        }

        /// <summary>
        /// An item counts as under itself. Always builds the caches first, then walks parent links
        /// until it meets the folder or reaches the root's null parent.
        /// </summary>
        public bool IsItemUnderFolder(
            object itemId,
            object folderItemId)
        {
            itemId = GetItemIdToUse(itemId);
            folderItemId = GetItemIdToUse(folderItemId);

            if (!AreCachesEnabled)
                BuildCaches();

            while (itemId != null)
            {
                if (itemId.Equals(folderItemId))
                    return true;

                itemId = GetParentItemId(itemId);
            }

            return false;
        }

        public TreeNode GetItemNode(
            object itemId,
            string cmPath)
        {
            itemId = GetItemIdToUse(itemId);

            if (AreCachesEnabled)
                return GetItemNode(itemId);

            TreeNode node = GetNodeFromPath(cmPath);

            if (IsSameItem(itemId, node))
                return node;

            BuildCaches();

            return GetItemNode(itemId);
        }

        /// <summary>
        /// The root node is replaced even without caches, while other items are recorded only once
        /// caches exist. The id is used as given, not translated.
        /// </summary>
        public void UpdateItem(
            object itemId,
            TreeNode node)
        {
            if (IsRootItem(itemId))
                mMountRootNode = node;

            if (!AreCachesEnabled)
                return;

            mNodesByItem[itemId] = node;
        }

        /// <summary>
        /// The parent link is written only when caches exist.
        /// </summary>
        public void UpdateItem(
            object parentItemId,
            object itemId,
            TreeNode node)
        {
            UpdateItem(itemId, node);

            if (!AreCachesEnabled)
                return;

            mParentsByItem[itemId] = parentItemId;
        }

        /// <summary>
        /// Removing the root drops the root and both maps, which disables the caches. For a
        /// directory the whole cached subtree is removed, stopping at xlink nodes; for a file only
        /// its own entries are removed.
        /// </summary>
        public void RemoveItem(object itemId)
        {
            if (IsRootItem(itemId))
            {
                RemoveFullTree();
                return;
            }

            if (!AreCachesEnabled)
                return;

            TreeNode node = GetItemNode(itemId);
            if (node == null)
                return;

            if (node.IsDirectory())
            {
                RemoveNodeTree(node);
                return;
            }

            RemoveNode(node);
        }

        /// <summary>
        /// Builds the path by walking parents up to the mount root. Example: for root, src, a.txt
        /// it forms "a.txt", then "src/a.txt", and at the root returns "/src/a.txt"; the root
        /// itself yields "/". Returns null if a node or parent link is missing before the root is
        /// reached.
        /// </summary>
        public string GetItemPath(object itemId)
        {
            itemId = GetItemIdToUse(itemId);

            if (!AreCachesEnabled)
                BuildCaches();

            string path = string.Empty;

            while (itemId != null)
            {
                TreeNode node = GetItemNode(itemId);

                if (node == null)
                    break;

                if (node == mMountRootNode)
                    return "/" + path;

                path = path == string.Empty ? node.Name : node.Name + "/" + path;

                itemId = GetParentItemId(itemId);
            }

            return null;
        }

        /// <summary>
        /// With caches, an unknown item is rejected without walking the path; otherwise the path
        /// must resolve to a node with this item id.
        /// </summary>
        public bool IsValidPathForItem(
            string cmPath,
            object itemId)
        {
            itemId = GetItemIdToUse(itemId);

            if (AreCachesEnabled && !mNodesByItem.ContainsKey(itemId))
                return false;

            TreeNode node = GetNodeFromPath(cmPath);
            return IsSameItem(itemId, node);
        }

        /// <summary>
        /// Virtual so derived finders can change how a path maps to a node.
        /// </summary>
        protected virtual TreeNode GetNodeFromPath(string cmPath)
        {
            return TreeWalker.GetNodeForPath(cmPath, mMountRootNode);
        }

        /// <summary>
        /// Callers must build the caches first; both maps are null until then.
        /// </summary>
        protected object GetParentItemId(object itemId)
        {
            object parentId;

            if (mParentsByItem.TryGetValue(itemId, out parentId))
                return parentId;

            return null;
        }

        protected TreeNode GetItemNode(object itemId)
        {
            TreeNode node;

            if (mNodesByItem.TryGetValue(itemId, out node))
                return node;

            return null;
        }

        /// <summary>
        /// Creates fresh maps even when there is no root or root revision. The caches are then
        /// enabled but empty, so later lookups report items as absent.
        /// </summary>
        protected void BuildCaches()
        {
            mParentsByItem = new Dictionary<object, object>();
            mNodesByItem = new Dictionary<object, TreeNode>();

            if (mMountRootNode == null)
                return;

            if (mMountRootNode.RevInfo == null)
                return;

            // The root is keyed by RevInfo.ItemId and given a null parent, which ends the parent
            // walks in IsItemUnderFolder and GetItemPath.
            mNodesByItem.Add(mMountRootNode.RevInfo.ItemId, mMountRootNode);
            mParentsByItem.Add(mMountRootNode.RevInfo.ItemId, null);

            if (!mMountRootNode.HasChildren)
                return;

            Queue<TreeNode> pendings = new Queue<TreeNode>();

            AddNodeChildren(mMountRootNode, pendings);

            while (pendings.Count > 0)
            {
                TreeNode node = pendings.Dequeue();

                mNodesByItem.Add(node.ItemId, node);

                if (!node.HasChildren)
                    continue;

                // Xlink nodes are indexed but not descended into, so items below an xlink stay out
                // of this mount's caches.
                if (XlinkTreeNode.IsXlinkNode(node))
                    continue;

                AddNodeChildren(node, pendings);
            }
        }

        /// <summary>
        /// Falls back to the given id when there is no translator or no mapping.
        /// </summary>
        object GetItemIdToUse(object itemId)
        {
            object reusedHeadItemId;

            if (mReusedTranslator != null && 
                mReusedTranslator.TryGetReusedHeadItemId(itemId, out reusedHeadItemId))
            {
                return reusedHeadItemId;
            }

            return itemId;
        }

        void AddNodeChildren(
            TreeNode node,
            Queue<TreeNode> pendings)
        {
            // Only children of changed nodes are filtered; deleted and moved-source entries among
            // them are left out.
            bool isChanged = node is TreeChangedNode;

            foreach (TreeNode child in node.Children)
            {
                if (isChanged && !IsLoadedChild(child))
                    continue;

                // The parent link is stored before the child is dequeued and indexed.
                // Dictionary.Add throws on a duplicate item id.
                mParentsByItem.Add(child.ItemId, node.RevInfo.ItemId);
                pendings.Enqueue(child);
            }
        }

        bool IsLoadedChild(TreeNode child)
        {
            TreeChangedNode chgChild = child as TreeChangedNode;

            if (chgChild == null)
                return true;

            return !chgChild.Deleted && !chgChild.MovedSrc;
        }

        bool IsSameItem(object itemId, TreeNode node)
        {
            return node != null && node.ItemId.Equals(itemId);
        }

        bool IsRootItem(object itemId)
        {
            return IsSameItem(itemId, mMountRootNode);
        }

        void RemoveNode(TreeNode node)
        {
            mParentsByItem.Remove(node.ItemId);
            mNodesByItem.Remove(node.ItemId);
        }

        /// <summary>
        /// Unlike BuildCaches, it enqueues every child, including deleted or moved ones;
        /// Dictionary.Remove ignores ids that were never cached.
        /// </summary>
        void RemoveNodeTree(TreeNode node)
        {
            Queue<TreeNode> pendings = new Queue<TreeNode>();
            pendings.Enqueue(node);

            while (pendings.Count > 0)
            {
                node = pendings.Dequeue();

                RemoveNode(node);

                if (!node.HasChildren)
                    continue;

                if (XlinkTreeNode.IsXlinkNode(node))
                    continue;

                foreach (TreeNode child in node.Children)
                    pendings.Enqueue(child);
            }
        }

        void RemoveFullTree()
        {
            mMountRootNode = null;
            mParentsByItem = null;
            mNodesByItem = null;
        }

        protected Dictionary<object, TreeNode> mNodesByItem;
        protected Dictionary<object, object> mParentsByItem;
        protected TreeNode mMountRootNode;

        protected readonly IReusedLocalAddedItemIdTranslator mReusedTranslator;
    }
}
