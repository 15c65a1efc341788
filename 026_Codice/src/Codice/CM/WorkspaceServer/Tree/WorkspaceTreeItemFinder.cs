/*
 * Maps each item id loaded in a mount to its workspace tree node. Regular items are keyed by their
 * long ItemId and xlinks by their Guid. A mount's map is built only when a query first needs it,
 * starting from the mount root and then adding the destinations of that mount's move transformer
 * rules. It is then kept in mMountCaches. AddNode and RemoveNode patch maps that already exist,
 * and Invalidate drops all of them so the next query rebuilds. Path lookups, mount resolution and
 * transformer rules come from the three searchers passed to the constructor.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.TransformerRule;

namespace Codice.CM.WorkspaceServer.Tree
{
    // Keeps a cache of the loaded items of each mount, so we can find whether an
    // item is loaded on a workspace tree without doing a server call
    internal class WorkspaceTreeItemFinder
    {
        internal WorkspaceTreeItemFinder(
            WorkspaceNodeSearcher nodeSearcher,
            WorkspaceTransformerRulesFinder rulesFinder,
            WorkspaceMountPointSearcher mountPointSearcher)
        {
            mNodeSearcher = nodeSearcher;
            mRulesFinder = rulesFinder;
            mMountPointSearcher = mountPointSearcher;
        }

        /// <summary>
        /// True before the first query and after Invalidate; in this state AddNode and RemoveNode
        /// do nothing.
        /// </summary>
        internal bool IsInvalidated
        {
            get { return mMountCaches.Count == 0; }
        }

        /// <summary>
        /// When the mount's map exists and lacks the item, this answers false immediately.
        /// Otherwise the node at the cm path must carry this item id in this mount. With no map
        /// built, the path check alone decides, so no map is built here.
        /// </summary>
        internal bool IsValidCmPathForItem(
            MountPointId mountId, string itemCmPath, object itemId)
        {
            if (IsMissingItem(mountId, itemId))
                return false;

            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                itemCmPath, WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);

            return IsValidNodeForItem(mountId, itemId, node);
        }

        /// <summary>
        /// Only ancestors are tested as the folder, never the item node itself. Example: item
        /// /a/b/c with folder /a tests /a/b, then /a, and returns true at /a.
        /// </summary>
        internal bool IsItemUnderFolder(
            MountPointWithPath mount,
            string itemCmPath, object itemId, object folderId)
        {
            if (IsMissingItem(mount.Id, itemId))
                return false;

            WorkspaceTreeNode itemNode = GetValidNodeForItem(
                mount, itemCmPath, itemId);

            if (itemNode == null)
                return false;

            while (itemNode.Parent != null)
            {
                itemNode = itemNode.Parent;

                if (IsValidNodeForItem(mount.Mount.Id, folderId, itemNode))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds and stores the mount map if it is missing. Returns null when the item is not in
        /// that map.
        /// </summary>
        internal string GetItemCmPath(
            MountPointWithPath mount, object itemId)
        {
            WorkspaceTreeNode itemNode = GetItemNode(mount, itemId);
            if (itemNode == null)
                return null;

            return WorkspaceNodeOperations.GetCmPath(itemNode);
        }

        /// <summary>
        /// Returns one flag per id in the same order as itemIds. Returns null when the mount can't
        /// be resolved from the workspace root.
        /// </summary>
        internal List<bool> AreItemsLoaded(
            MountPointId mountId, List<object> itemIds, bool bHasTransformerRules)
        {
            Dictionary<object, WorkspaceTreeNode> cache = GetMountCacheByMountId(
                mountId, bHasTransformerRules);

            if (cache == null)
                return null;

            List<bool> result = new List<bool>(itemIds.Count);
            foreach (object itemId in itemIds)
                result.Add(cache.ContainsKey(itemId));

            return result;
        }

        /// <summary>
        /// Returns false both when the mount can't be resolved and when the item is absent from its
        /// map.
        /// </summary>
        internal bool IsItemLoadedOnMountId(
            MountPointId mountId, object itemId, bool bHasTransformerRules)
        {
            Dictionary<object, WorkspaceTreeNode> cache = GetMountCacheByMountId(
                mountId, bHasTransformerRules);

            if (cache == null)
                return false;

            return cache.ContainsKey(itemId);
        }

        internal bool IsItemLoaded(MountPointWithPath mount, object itemId)
        {
            WorkspaceTreeNode node = GetItemNode(mount, itemId);
            return (node != null);
        }

        // We keep our cache up to date instead of invalidating it:
        // - an xlinked node is added to the cache of its parent's mount
        // - a node with revision info is added to the cache of its own mount
        internal void AddNode(WorkspaceTreeNode node)
        {
            // With no maps held there is nothing to patch, and the next rebuild reads the node
            // from the tree.
            if (mMountCaches.Count == 0)
                return;

            // Keying the xlink by its GUID matches how FillItemsForMount stores xlinks. There is
            // no return here, so an xlink node that has RevInfo is also stored below under its
            // item id, in the mount found from the node itself.
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
            {
                WorkspaceTreeNode parentNode = mNodeSearcher.GetOriginalParentNode(node);
                MountPointId mountId = mMountPointSearcher.GetMountPointIdFromNode(parentNode);

                Dictionary<object, WorkspaceTreeNode> cache = FindMountIdCache(mountId);

                if (cache != null)
                {
                    ClientXlink xlink = ((XlinkWorkspaceTreeNode)node).Xlink;
                    cache[xlink.GUID] = node;
                }
            }

            if (node.RevInfo == null)
                return;

            MountPointId id = mMountPointSearcher.GetMountPointIdFromNode(node);

            // Only a map that already exists is patched; an unbuilt map picks the node up when it
            // is built from the tree.
            Dictionary<object, WorkspaceTreeNode> mountCache = FindMountIdCache(id);
            if (mountCache == null)
                return;

            mountCache[node.RevInfo.ItemId] = node;
        }

        // When an item with children or an xlink is removed we invalidate the
        // whole cache: removing each implied node would be overkill given the
        // size of the cache. Otherwise the single item is removed from its mount
        // cache.
        internal void RemoveNode(WorkspaceTreeNode node)
        {
            if (mMountCaches.Count == 0)
                return;

            if (node.HasChildren || XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
            {
                Invalidate();
                return;
            }

            if (node.RevInfo == null)
                return;

            MountPoint mount = mMountPointSearcher.GetMountPointFromNode(node);
            Dictionary<object, WorkspaceTreeNode> mountCache = FindMountIdCache(mount.Id);
            if (mountCache == null)
                return;

            // Removing an id the map does not hold leaves the map unchanged.
            mountCache.Remove(node.RevInfo.ItemId);
        }

        /// <summary>
        /// The ids are copied as keys with null values into a new dictionary. Callers can use it as
        /// a set without touching the stored map. The result is empty when no map is available.
        /// </summary>
        internal Dictionary<object, object> BuildLoadedItemsCache(MountPointWithPath mount)
        {
            Dictionary<object, WorkspaceTreeNode> mountCache = GetMountCacheByMountPath(mount);

            Dictionary<object, object> result =
                new Dictionary<object, object>();

            if (mountCache == null)
                return result;

            foreach (object id in mountCache.Keys)
                result.Add(id, null);

            return result;
        }

        /// <summary>
        /// The map is built on demand. BuildMountPathCache always returns a dictionary, so
        /// mountCache is set by the time TryGetValue runs.
        /// </summary>
        internal WorkspaceTreeNode GetItemNode(
            MountPointWithPath mount, object itemId)
        {
            Dictionary<object, WorkspaceTreeNode> mountCache = GetMountCacheByMountPath(mount);

            WorkspaceTreeNode itemNode;
            if (mountCache.TryGetValue(itemId, out itemNode))
                return itemNode;

            return null;
        }

        internal void Invalidate()
        {
            mMountCaches.Clear();
        }

        /// <summary>
        /// Reports an item as missing only when the mount's map is already built. With no map it
        /// returns false, so callers fall back to path checks instead of building the map.
        /// </summary>
        bool IsMissingItem(MountPointId mountId, object itemId)
        {
            Dictionary<object, WorkspaceTreeNode> cache;
            if (!mMountCaches.TryGetValue(mountId, out cache))
                return false;

            return !cache.ContainsKey(itemId);
        }

        /// <summary>
        /// The runtime type of the id picks the check. A long is a regular item. Any other id is
        /// cast to Guid and needs an xlink node, so ids passed here must be either long or Guid.
        /// </summary>
        bool IsValidNodeForItem(
            MountPointId mountId,
            object itemId, WorkspaceTreeNode node)
        {
            if (node == null)
                return false;

            if (itemId is long)
                return IsValidNodeForStandardItem(mountId, (long)itemId, node);

            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return false;

            return IsValidNodeForXlink(
                mountId, (Guid)itemId, (XlinkWorkspaceTreeNode)node);
        }

        /// <summary>
        /// Both the item id and the mount derived from the node must match, so a node with the same
        /// item id in a different mount is rejected.
        /// </summary>
        bool IsValidNodeForStandardItem(
            MountPointId mountId,
            long itemId,
            WorkspaceTreeNode node)
        {
            if (node.RevInfo == null)
                return false;

            if (node.RevInfo.ItemId != itemId)
                return false;

            MountPointId nodeMountId =
                mMountPointSearcher.GetMountPointIdFromNode(node);

            return mountId.Equals(nodeMountId);
        }

        /// <summary>
        /// The mount is taken from the xlink's original parent, the same mount whose map stores the
        /// xlink by GUID, rather than from the xlink's own content.
        /// </summary>
        bool IsValidNodeForXlink(
            MountPointId mountId,
            Guid itemId,
            XlinkWorkspaceTreeNode node)
        {
            if (node.Xlink.GUID != itemId)
                return false;

            WorkspaceTreeNode parentNode =
                mNodeSearcher.GetOriginalParentNode(node);
            MountPointId parentNodeMountId =
                mMountPointSearcher.GetMountPointIdFromNode(parentNode);

            return mountId.Equals(parentNodeMountId);
        }

        WorkspaceTreeNode GetValidNodeForItem(
            MountPointWithPath mount, string itemCmPath, object itemId)
        {
            // If the cache for this mount exists it is already valid because it has not
            // been invalidated since we built it, so we directly return the
            // node from the cache
            if (mMountCaches.ContainsKey(mount.Id))
                return GetItemNode(mount, itemId);

            // There is no cache for the mount, so we try to find the node by its
            // path to see if it's valid
            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                itemCmPath, WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);

            // The node found by path is valid, so we return it
            if (IsValidNodeForItem(mount.Id, itemId, node))
                return node;

            // The node is not valid, so we need to build the cache now
            return GetItemNode(mount, itemId);
        }

        /// <summary>
        /// Resolves the mount from its id by starting at the workspace root node "/". If it can't
        /// be resolved, null is returned and nothing is stored, so a later call tries again.
        /// </summary>
        Dictionary<object, WorkspaceTreeNode> GetMountCacheByMountId(
            MountPointId mountId, bool bHasTransformerRules)
        {
            Dictionary<object, WorkspaceTreeNode> result = null;
            if (mMountCaches.TryGetValue(mountId, out result))
                return result;

            MountPointWithPath mount = mMountPointSearcher.GetMountPointWithPath(
                mountId, mNodeSearcher.GetNodeForPath(
                    "/", WorkspaceNodeSearcher.SearchPathOptions.IsCmPath),
                bHasTransformerRules);

            if (mount == null)
                return null;

            result = BuildMountPathCache(mount);

            if (result == null)
                return null;

            mMountCaches[mountId] = result;
            return result;
        }

        /// <summary>
        /// The caller already supplies the mount with its path, so the map is built directly
        /// without resolving the mount.
        /// </summary>
        Dictionary<object, WorkspaceTreeNode> GetMountCacheByMountPath(
            MountPointWithPath mount)
        {
            Dictionary<object, WorkspaceTreeNode> result;
            if (!mMountCaches.TryGetValue(mount.Id, out result))
            {
                result = BuildMountPathCache(mount);
                if (result == null)
                    return null;

                mMountCaches[mount.Id] = result;
            }

            return result;
        }

        /// <summary>
        /// The root is filled with bIsRepRoot true, so it is stored under its item id even if it is
        /// an xlink or transformed node. Its children then follow the usual skipping.
        /// </summary>
        Dictionary<object, WorkspaceTreeNode> BuildMountPathCache(
            MountPointWithPath mount)
        {
            Dictionary<object, WorkspaceTreeNode> result =
                new Dictionary<object, WorkspaceTreeNode>();

            WorkspaceTreeNode repRoot = mMountPointSearcher.GetMountPointRootNode(mount);
            FillItemsForMount(repRoot, true, result);

            AddTransformedMovedNodes(mount.Mount, result);

            return result;
        }

        void AddTransformedMovedNodes(
            MountPoint mount,
            Dictionary<object, WorkspaceTreeNode> mountCache)
        {
            // Only Move rules of this mount contribute. Each destination is filled as a root, so
            // the skip for transformed and xlink nodes does not apply to the destination node
            // itself.
            IList<ExtendedTransformerRule> rules = mRulesFinder.GetTransformerRules();
            if (rules == null)
                return;

            foreach (ExtendedTransformerRule rule in rules)
            {
                if (!rule.MountId.Equals(mount.Id))
                    continue;

                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                WorkspaceTreeNode destinationNode = mNodeSearcher.GetNodeForPath(
                    ((TransformerMoveRule)rule.Rule).Destination,
                    WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);

                CmAssert.AssertIsNotNull(destinationNode,
                    "WkNode for transformer rule has not been found.");

                FillItemsForMount(destinationNode, true, mountCache);
            }
        }

        // The cache for a mount holds every node loaded below its root. Below the
        // root, transformed nodes are skipped, and xlinked nodes are stored by
        // their xlink GUID without going into them, since their contents belong
        // to another mount.
        void FillItemsForMount(
            WorkspaceTreeNode node,
            bool bIsRepRoot,
            Dictionary<object, WorkspaceTreeNode> mountCache)
        {
            if (!bIsRepRoot)
            {
                if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                    return;

                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                {
                    ClientXlink xlink = ((XlinkWorkspaceTreeNode)node).Xlink;
                    mountCache[xlink.GUID] = node;
                    return;
                }
            }

            // Nodes reaching this point are keyed by item id, so their RevInfo must be set. A
            // later node with the same id replaces the earlier one.
            mountCache[node.RevInfo.ItemId] = node;

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode childNode in node.Children)
                FillItemsForMount(childNode, false, mountCache);
        }

        Dictionary<object, WorkspaceTreeNode> FindMountIdCache(
            MountPointId mountId)
        {
            Dictionary<object, WorkspaceTreeNode> result;
            if (mMountCaches.TryGetValue(mountId, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Per mount, a map from item id (a boxed long ItemId or xlink Guid) to the node holding
        /// it. An empty outer dictionary means the cache is invalidated.
        /// </summary>
        readonly Dictionary<MountPointId, Dictionary<object, WorkspaceTreeNode>>
            mMountCaches = new Dictionary<MountPointId, Dictionary<object, WorkspaceTreeNode>>();

        readonly WorkspaceNodeSearcher mNodeSearcher;
        readonly WorkspaceTransformerRulesFinder mRulesFinder;
        readonly WorkspaceMountPointSearcher mMountPointSearcher;
    }
}
