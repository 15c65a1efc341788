/*
 * Two ways to find, for a controlled item, the revision it has in the workspace's head. Each fills
 * a cache keyed by mount point and then item id on the first GetHeadRevision call. The
 * full-workspace resolver diffs the loaded changeset against the target changeset and keeps the
 * revisions from that diff. The partial-workspace resolver walks the head tree and records every
 * revision, giving xlinked subtrees their own mount ids. In both, an item missing from the cache
 * keeps the revision it was passed with.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Trees;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class FullWorkspaceRevisionHeadResolver : IRevisionHeadResolver
    {
        internal FullWorkspaceRevisionHeadResolver(
            WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Returns revInfo itself for a null revision, a negative item id, an unknown mount point
        /// or an item the diff did not touch, so a caller that passes a revision always gets one
        /// back.
        /// </summary>
        public RevisionInfo GetHeadRevision(
            MountPointWithPath mountPoint, RevisionInfo revInfo)
        {
            if (revInfo == null || revInfo.ItemId < 0)
                return revInfo;

            Initialize();

            Dictionary<long, RevisionInfo> items;

            if (!mItemsCache.TryGetValue(mountPoint.Id, out items))
                return revInfo;

            RevisionInfo resultRevInfo;
            if (items.TryGetValue(revInfo.ItemId, out resultRevInfo))
                return resultRevInfo;

            return revInfo;
        }

        /// <summary>
        /// Runs once per instance; later calls reuse the cache.
        /// </summary>
        void Initialize()
        {
            if (mbInitialized)
                return;

            List<ClientDiff> differences = GetDifferences();

            foreach (ClientDiff diff in differences)
            {
                // Deleted and moved entries are left out, so those items fall back to the revision
                // passed in.
                if (diff.Diff.Status == Difference.DiffNodeStatus.Deleted ||
                    diff.Diff.Status == Difference.DiffNodeStatus.Moved)
                {
                    continue;
                }

                if (diff.Diff.RevInfo == null)
                    continue;

                Dictionary<long, RevisionInfo> items;
                if (!mItemsCache.TryGetValue(diff.Mount.Id, out items))
                {
                    items = new Dictionary<long, RevisionInfo>();
                    mItemsCache.Add(diff.Mount.Id, items);
                }

                // A later diff entry for the same item on the same mount replaces an earlier one.
                items[diff.Diff.RevInfo.ItemId] = diff.Diff.RevInfo;
            }

            mbInitialized = true;
        }

        List<ClientDiff> GetDifferences()
        {
            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            ISelectorHandler wkSelHandler =
                CmConnection.Get().GetWorkspaceSelectorHandler();

            long wkLoadedChangeset = wkTreeHandler.GetLoadedChangeset(mWkInfo);
            long wkTargetChangeset = wkSelHandler.GetTargetChangeset(mWkInfo);

            // When the workspace already sits on its target changeset there is nothing to diff,
            // and every lookup returns its input.
            if (wkLoadedChangeset == wkTargetChangeset)
                return new List<ClientDiff>();

            // The diff is run from the mount point found at the workspace root path.
            MountPointWithPath mount = wkTreeHandler.GetMountPointFromPath(mWkInfo.ClientPath);

            DiffChangesetCmdImpl diffChangeset = new DiffChangesetCmdImpl(null);

            return diffChangeset.Diff(
                mount,
                wkLoadedChangeset,
                wkTargetChangeset,
                Codice.CM.Common.Merge.DiffModifiers.None);
        }

        Dictionary<MountPointId, Dictionary<long, RevisionInfo>> mItemsCache =
            new Dictionary<MountPointId, Dictionary<long, RevisionInfo>>();

        bool mbInitialized = false;
        readonly WorkspaceInfo mWkInfo;
    }

    internal class PartialWorkspaceRevisionHeadResolver : IRevisionHeadResolver
    {
        internal PartialWorkspaceRevisionHeadResolver(
            WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public RevisionInfo GetHeadRevision(
            MountPointWithPath mountPoint, RevisionInfo revInfo)
        {
            if (revInfo == null || revInfo.ItemId < 0)
                return revInfo;

            Initialize();

            Dictionary<long, RevisionInfo> items;

            if (!mItemsCache.TryGetValue(mountPoint.Id, out items))
                return revInfo;

            RevisionInfo resultRevInfo;
            if (items.TryGetValue(revInfo.ItemId, out resultRevInfo))
                return resultRevInfo;

            return revInfo;
        }

        /// <summary>
        /// Loads the head tree once and records every reachable node, starting at the workspace
        /// root mount.
        /// </summary>
        void Initialize()
        {
            if (mbInitialized)
                return;

            GameUITreeContent gameUITree = TreeLoader.GetHeadTree(mWkInfo);
            WalkTree(gameUITree.Tree, MountPointId.WORKSPACE_ROOT);

            mbInitialized = true;
        }

        /// <summary>
        /// A node without revision info is skipped together with its whole subtree.
        /// </summary>
        void WalkTree(TreeNode treeNode, MountPointId nodeMountId)
        {
            if (treeNode.RevInfo == null)
                return;

            Dictionary<long, RevisionInfo> items = GetItemsCache(nodeMountId);
            // Keyed under the node's mount id, so an item id inside an xlink does not overwrite
            // the same id in the parent tree.
            items[treeNode.RevInfo.ItemId] = treeNode.RevInfo;

            if (!treeNode.HasChildren)
                return;

            foreach (TreeNode childNode in treeNode.Children)
                WalkTree(childNode, GetMountId(childNode, nodeMountId));
        }

        /// <summary>
        /// An xlink node starts a new mount id built from the xlink GUID and the parent's mount id,
        /// so nested xlinks get ids that chain back to their parents; other nodes keep the parent's
        /// id.
        /// </summary>
        MountPointId GetMountId(TreeNode treeNode, MountPointId parentMountId)
        {
            if (XlinkTreeNode.IsXlinkNode(treeNode))
            {
                return MountPointId.BuildForXlink(
                    XlinkTreeNode.GetXlink(treeNode).GUID, parentMountId);
            }

            return parentMountId;
        }

        /// <summary>
        /// Creates the map for a mount point the first time it is needed.
        /// </summary>
        Dictionary<long, RevisionInfo> GetItemsCache(MountPointId mountPointId)
        {
            Dictionary<long, RevisionInfo> result;
            if (!mItemsCache.TryGetValue(mountPointId, out result))
            {
                result = new Dictionary<long, RevisionInfo>();
                mItemsCache.Add(mountPointId, result);
            }

            return result;
        }

        Dictionary<MountPointId, Dictionary<long, RevisionInfo>> mItemsCache =
            new Dictionary<MountPointId, Dictionary<long, RevisionInfo>>();

        bool mbInitialized = false;
        readonly WorkspaceInfo mWkInfo;
    }
}
