/*
 * Answers whether an item appears in the current workspace changes tree by flattening that tree
 * into a set of item ids per mount point. Build walks the tree recursively from the workspace root
 * mount and switches to a new mount id under an xlink or a transformed node. The finished map does
 * not change after Build and serves the IsItemLoaded lookups. A null tree yields an empty map, so
 * every item then reads as not loaded.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    class LoadedChangedChecker : ILoadedChecker
    {
        /// <summary>
        /// Private, so instances come only from Build, which fills the map completely before
        /// handing it over.
        /// </summary>
        LoadedChangedChecker(
            Dictionary<MountPointId, Dictionary<object, object>> itemHashsetByMount)
        {
            mItemIdHashsetByMountId = itemHashsetByMount;
        }

        internal static LoadedChangedChecker Build(TreeChangedNode wkCurrentChgTree)
        {
            return new LoadedChangedChecker(BuildItemHashsetByMount(wkCurrentChgTree));
        }

        static Dictionary<MountPointId, Dictionary<object, object>> BuildItemHashsetByMount(
            TreeChangedNode chgTree)
        {
            Dictionary<MountPointId, Dictionary<object, object>> itemHashsetByMount =
                new Dictionary<MountPointId, Dictionary<object, object>>();

            if (chgTree != null)
                FillItemHashsetByMount(
                    chgTree,
                    MountPointId.WORKSPACE_ROOT,
                    itemHashsetByMount);

            return itemHashsetByMount;
        }

        static void FillItemHashsetByMount(
            TreeChangedNode chgNode,
            MountPointId parentMountId,
            Dictionary<MountPointId, Dictionary<object, object>> itemHashsetByMount)
        {
            // The xlink's GUID is recorded under the parent mount, while the node's own item and
            // all its children go under the xlink's mount computed below.
            if (chgNode.Xlinked)
                AddItem(parentMountId, chgNode.Xlink.GUID, itemHashsetByMount);

            MountPointId mountId = GetNodeMountId(chgNode, parentMountId);

            if (chgNode.RevInfo != null)
                AddItem(mountId, chgNode.RevInfo.ItemId, itemHashsetByMount);

            if (!chgNode.HasChildren)
                return;

            foreach (TreeChangedNode child in chgNode.Children)
                FillItemHashsetByMount(child, mountId, itemHashsetByMount);
        }

        static MountPointId GetNodeMountId(
            TreeChangedNode chgNode,
            MountPointId parentMountId)
        {
            if (chgNode.Xlinked)
                return MountPointId.BuildForXlink(
                    chgNode.Xlink.GUID, parentMountId);

            // A transformed node carries its own mount id, which replaces the parent's mount id
            // for the node and its whole subtree.
            if (chgNode.IsTransformed)
                return chgNode.TransformedMountId;

            return parentMountId;
        }

        static void AddItem(
            MountPointId mountId,
            object itemId,
            Dictionary<MountPointId, Dictionary<object, object>> itemHashsetByMount)
        {
            Dictionary<object, object> itemIdsDict;

            if (!itemHashsetByMount.TryGetValue(mountId, out itemIdsDict))
            {
                itemIdsDict = new Dictionary<object, object>();
                itemHashsetByMount.Add(mountId, itemIdsDict);
            }

            // Values are always null because the dictionary serves as a hash set, and the indexer
            // assignment makes adding the same id twice harmless.
            itemIdsDict[itemId] = null;
        }

        public bool IsItemLoaded(MountPointId mountId, object itemId)
        {
            Dictionary<object, object> itemIdsDict;
            // A mount with no recorded items gives false rather than an exception.
            if (!mItemIdHashsetByMountId.TryGetValue(mountId, out itemIdsDict))
                return false;

            return itemIdsDict.ContainsKey(itemId);
        }

        Dictionary<MountPointId, Dictionary<object, object>> mItemIdHashsetByMountId;
    }

    /// <summary>
    /// Public entry point that returns the internal checker through the ILoadedChecker interface.
    /// </summary>
    public static class TestingLoadedChangedCheckerBuilder
    {
        public static ILoadedChecker Build(TreeChangedNode chgTree)
        {
            return LoadedChangedChecker.Build(chgTree);
        }
    }
}
