/*
 * Indexes workspace tree nodes by item id, grouped per mount point, so an update can find the
 * local node that holds a given repository item. BuildIndex walks a subtree and carries the mount
 * id down, switching it at xlink and transformed nodes. SetMountPointItem and RemoveMountPointItem
 * keep the index current as nodes change. CheckDuplicateItems clears everything, rebuilds from the
 * root over visited nodes only, and reports each item id seen twice under one mount. Per-mount
 * maps are created on first access, so a lookup for an unknown mount gets an empty map rather than
 * failing.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Update
{
    internal class MountPointItemCache
    {
        internal MountPointItemCache(UpdateCommonData updateData)
        {
            mUpdateData = updateData;
        }

        /// <summary>
        /// Indexes without duplicate checks; with bRecursive false only the node itself is added.
        /// </summary>
        internal void BuildIndex(
            WorkspaceTreeNode node,
            bool bRecursive,
            MountPointId mountId)
        {
            BuildIndex(node, bRecursive, false, mountId);
        }

        internal WorkspaceTreeNode GetMountPointItemNode(
            MountPointId mountId,
            long itemId)
        {
            // Creates and stores an empty map for an unseen mount as a side effect.
            Dictionary<long, WorkspaceTreeNode> cache =
                GetMounPointItemCache(mountId);

            WorkspaceTreeNode result = null;
            if (!cache.TryGetValue(itemId, out result))
                return null;

            return result;
        }

        internal void CheckDuplicateItems(
            WorkspaceTreeNode root,
            MountPointId rootMountId)
        {
            // Clearing first means any item id seen twice during the walk is a real duplicate and
            // not an entry left from earlier indexing.
            mItemIndex.Clear();

            BuildIndex(root, true, true, rootMountId);
        }

        internal void RemoveMountPointItem(
            MountPointId mountId,
            long itemId)
        {
            Dictionary<long, WorkspaceTreeNode> cache =
                GetMounPointItemCache(mountId);

            cache.Remove(itemId);
        }

        internal void SetMountPointItem(
            MountPointId mountId, 
            long itemId,
            WorkspaceTreeNode node,
            bool bCheckDuplicated)
        {
            Dictionary<long, WorkspaceTreeNode> cache =
                GetMounPointItemCache(mountId);

            WorkspaceTreeNode nodeInCache = null;
            // Duplicates are reported only when asked, and either way the new node then replaces
            // the one in the map.
            if (bCheckDuplicated &&
                cache.TryGetValue(itemId, out nodeInCache))
            {
                string currentNodePath = WorkspaceTreeNodePathResolver.
                    GetNodeFullPath(nodeInCache);

                string duplicatedNodePath = WorkspaceTreeNodePathResolver.
                    GetNodeFullPath(node);

                CmClientException duplicatedError = new CmClientException(
                    "DUPLICATED_ITEM_ON_WK", 
                    currentNodePath, 
                    duplicatedNodePath);

                // The file-or-directory kind comes from the new node and is used for both report
                // lines.
                bool bIsFile = node.RevInfo.Type != 
                    EnumRevisionType.enDirectory;

                mUpdateData.Report.AddErrorLine(
                    BuildUpdateReport.ExceptionError(duplicatedError, currentNodePath, bIsFile));

                mUpdateData.Report.AddErrorLine(
                    BuildUpdateReport.ExceptionError(duplicatedError, duplicatedNodePath, bIsFile));

                mUpdateData.MessageManager.NotifyDuplicatedItemException(
                    duplicatedError, currentNodePath, duplicatedNodePath);
            }

            // The last node indexed for an item id wins.
            cache[itemId] = node;
        }

        void BuildIndex(
            WorkspaceTreeNode node,
            bool bRecursive,
            bool bCheckDuplicates,
            MountPointId parentMountId)
        {
            if (node == null)
                return;

            // During the duplicate check an unvisited node is skipped together with its whole
            // subtree.
            if (bCheckDuplicates && !node.bVisited)
                return;

            // The mount id found here is passed to all children, so nodes under an xlink are
            // indexed under the xlink's mount.
            parentMountId = GetNodeMountId(node, parentMountId);

            SetMountPointItem(parentMountId, node.RevInfo.ItemId, node, bCheckDuplicates);

            if (!bRecursive)
                return;

            if (node.Children == null)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                BuildIndex(child, true, bCheckDuplicates, parentMountId);
            }
        }

        MountPointId GetNodeMountId(WorkspaceTreeNode node, MountPointId parentMountId)
        {
            // An xlink mount id combines the xlink GUID with the enclosing mount id.
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return MountPointId.BuildForXlink(
                    XlinkWorkspaceTreeNode.GetXlink(node).GUID,parentMountId);

            // A transformed node carries its own mount id, used as it stands.
            if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return TransformedWorkspaceTreeNode.GetTransformedMountId(node);

            return parentMountId;
        }

        Dictionary<long, WorkspaceTreeNode> GetMounPointItemCache(MountPointId mountId)
        {
            Dictionary<long, WorkspaceTreeNode> result = null;
            if (!mItemIndex.TryGetValue(mountId, out result))
            {
                result = new Dictionary<long, WorkspaceTreeNode>();
                mItemIndex[mountId] = result;
            }

            return result;
        }

        UpdateCommonData mUpdateData;

        /// <summary>
        /// Outer key is the mount point and inner key is the item id.
        /// </summary>
        Dictionary<MountPointId, Dictionary<long, WorkspaceTreeNode>> mItemIndex =
            new Dictionary<MountPointId, Dictionary<long, WorkspaceTreeNode>>();
    }
}
