/*
 * Indexes a tree of changed nodes by mount and item id so checkin code can find a change with two
 * dictionary lookups. Build walks the tree once: nodes start under the workspace root mount, and
 * each xlinked node with children opens a new mount that receives its descendants. The two-level
 * dictionary is filled only at construction; later methods read it, and the fs-protection update
 * writes into the checkin data of cached nodes. Moved-source nodes and everything beneath them are
 * never indexed.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Commands.Mount;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinChangesFinder :
        IChangesFinder,
        CheckinTreeBuilder.ILocalCmPathResolver,
        MountDifferencesApplier.IUpdateCiDataFsProtection
    {
        /// <summary>
        /// Private so that instances come only from Build, which fills the cache.
        /// </summary>
        private CheckinChangesFinder()
        {
            mCache = new Dictionary<MountPointId, Dictionary<object, TreeChangedNode>>();
        }

        public static CheckinChangesFinder Build(TreeChangedNode chgTree)
        {
            CheckinChangesFinder result = new CheckinChangesFinder();
            result.FillCache(chgTree);
            return result;
        }

        /// <summary>
        /// Null when the item is not cached or its checkin data is not GameUICheckinItemData.
        /// </summary>
        public GameUICheckinItemData GetCiData(MountPointId mountId, object itemId)
        {
            TreeChangedNode chgNode = GetChgNode(mountId, itemId);

            if (chgNode == null)
                return null;

            return chgNode.CheckinData as GameUICheckinItemData;
        }

        public bool IsItemChanged(MountPointId mountId, object itemId) 
        {
            Dictionary<object, TreeChangedNode> mountCache;

            if (!mCache.TryGetValue(mountId, out mountCache))
                return false;

            return mountCache.ContainsKey(itemId);
        }

        /// <summary>
        /// Collects client paths in confirmed mounts only, skipping deleted items, moved sources
        /// and directories, so only file entries are returned.
        /// </summary>
        public List<string> GetConfirmedFilePaths(
            string wkPath, ConfirmedMounts confirmedMounts)
        {
            List<string> result = new List<string>();

            foreach (MountPointId mountId in mCache.Keys)
            {
                if (!confirmedMounts.IsConfirmed(mountId))
                    continue;

                Dictionary<object, TreeChangedNode> mountCache =
                    mCache[mountId];

                foreach (TreeChangedNode chgNode in mountCache.Values)
                {
                    if (chgNode.Deleted || chgNode.MovedSrc)
                        continue;

                    if (chgNode.IsDirectory())
                        continue;

                    result.Add(chgNode.GetClientPath(wkPath));
                }
            }

            return result;
        }

        internal string GetChangePath(
            string wkPath,
            MountPointId mountId,
            object itemId)
        {
            TreeChangedNode chgNode = GetChgNode(
                mountId, itemId);

            if (chgNode == null)
                return null;

            return chgNode.GetClientPath(wkPath);
        }

        internal string GetChangeCmPath(
            MountPointId mountId,
            object itemId)
        {
            TreeChangedNode chgNode = GetChgNode(
                mountId, itemId);

            if (chgNode == null)
                return null;

            return chgNode.GetCmPath();
        }

        /// <summary>
        /// Looks the xlink node up in the parent mount, using mountId.Id as its item id; null when
        /// no such node is cached there.
        /// </summary>
        internal MountPointWithPath GetXlinkMountPointWithPath(MountPointId mountId)
        {
            TreeChangedNode chgNode = GetChgNode(
                mountId.Parent, mountId.Id);

            if (chgNode == null)
                return null;

            return new MountPointWithPath(
                mountId, chgNode.Xlink.RepSpec, chgNode.GetCmPath());
        }

        /// <summary>
        /// Returns a new list, so callers can modify it without touching the cache; an unknown
        /// mount gives an empty list.
        /// </summary>
        internal List<TreeChangedNode> GetChangesByMount(MountPointId mountId)
        {
            Dictionary<object, TreeChangedNode> mountCache;

            if (!mCache.TryGetValue(mountId, out mountCache))
                return new List<TreeChangedNode>(0);

            return new List<TreeChangedNode>(mountCache.Values);
        }

        string CheckinTreeBuilder.ILocalCmPathResolver.GetItemCmPath(
            MountPointId mountId, object itemId)
        {
            TreeChangedNode chgNode = GetChgNode(
                mountId, itemId);

            if (chgNode == null)
                return null;

            return chgNode.GetCmPath();
        }

        /// <summary>
        /// Does nothing for items that are not cached or have no checkin data.
        /// </summary>
        void MountDifferencesApplier.IUpdateCiDataFsProtection.Update(
            MountPointId mountId, object itemId, int fsProtection)
        {
            TreeChangedNode chgNode = GetChgNode(
                mountId, itemId);

            if (chgNode == null)
                return;

            if (chgNode.CheckinData == null)
                return;

            chgNode.CheckinData.ItemFSProtection = fsProtection;
        }

        TreeChangedNode GetChgNode(
            MountPointId mountId,
            object itemId)
        {
            Dictionary<object, TreeChangedNode> mountCache;

            if (!mCache.TryGetValue(mountId, out mountCache))
                return null;

            TreeChangedNode result;

            if (mountCache.TryGetValue(itemId, out result))
                return result;

            return null;
        }

        /// <summary>
        /// The workspace root mount is registered before the walk so the root node and its
        /// non-xlinked descendants land in it.
        /// </summary>
        void FillCache(TreeChangedNode chgTree)
        {
            Dictionary<object, TreeChangedNode> mountCache =
                new Dictionary<object, TreeChangedNode>();

            mCache.Add(
                MountPointId.WORKSPACE_ROOT,
                mountCache);

            FillCache(MountPointId.WORKSPACE_ROOT, chgTree, mountCache);
        }

        void FillCache(
            MountPointId mountId,
            TreeChangedNode chgNode,
            Dictionary<object, TreeChangedNode> mountCache)
        {
            // A moved source is skipped together with its subtree, so lookups and
            // GetConfirmedFilePaths never see it.
            if (chgNode.MovedSrc)
                return;

            // Dictionary.Add throws ArgumentException if the same item id appears twice within one
            // mount.
            mountCache.Add(chgNode.ItemId, chgNode);

            if (!chgNode.HasChildren)
                return;

            // Only reached when the node has children, so an empty xlinked node opens no mount.
            // The node is stored twice: under ItemId in the enclosing mount and under
            // RevInfo.ItemId in the new mount, whose id combines the xlink GUID with the parent
            // mount. Example: an xlink at /lib under the root gets BuildForXlink(guid,
            // WORKSPACE_ROOT), and /lib/a.c is cached there, not in the root mount.
            if (chgNode.Xlinked)
            {
                mountId = MountPointId.BuildForXlink(
                    chgNode.Xlink.GUID, mountId);

                mountCache = new Dictionary<object, TreeChangedNode>();
                mCache.Add(mountId, mountCache);
                mountCache.Add(chgNode.RevInfo.ItemId, chgNode);
            }

            foreach (TreeChangedNode child in chgNode.Children)
                FillCache(mountId, child, mountCache);
        }

        /// <summary>
        /// Maps each mount id to a map from item id to changed node; FillCache is the only writer.
        /// </summary>
        Dictionary<MountPointId, Dictionary<object, TreeChangedNode>> mCache;
    }
}
