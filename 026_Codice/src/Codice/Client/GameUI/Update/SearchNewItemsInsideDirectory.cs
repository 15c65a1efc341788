/*
 * Compares the children of a local directory node with the children of a head node and records
 * each head child that has no local match as an Added difference in OutOfDateItems. It walks down
 * into the subtree of each such child, and an xlink starts a new mount with paths restarting at
 * its root. Before a child is added, a changed item that already uses its name in the same parent
 * is checked. That clash may produce a warning and an entry in the involved changed items instead.
 * Processed items are remembered per mount and item id, so one instance handles each item once.
 * SelectedItemsCache collects item ids per mount from the workspace trees under given paths, with
 * xlinks followed into mount ids of their own.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.BaseCommands;
using Codice.Client.GameUI.Explorer;

namespace Codice.Client.GameUI.Update
{
    /// <summary>
    /// Keeps the set of processed items for its whole lifetime. If one instance is reused across
    /// several AddNewItems calls, items already reached in an earlier call are skipped.
    /// </summary>
    internal class SearchNewItemsInsideDirectory
    {
        internal SearchNewItemsInsideDirectory(
            LazyConfigurationTreeNodeCache localTreeCache,
            TreeChangedNodeCache changedCache,
            List<ErrorMessage> warnings,
            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems)
        {
            mLocalTreeCache = localTreeCache;
            mChangedCache = changedCache;
            mWarnings = warnings;
            mInvolvedChangedItems = involvedChangedItems;
        }

        /// <summary>
        /// localNode must be non-null whenever headNode has children, because its HasChildren is
        /// read without a check.
        /// </summary>
        internal void AddNewItems(
            MountPointWithPath mount,
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode headNode,
            string relativeCmPath,
            OutOfDateItems outOfDate)
        {
            if (headNode == null)
                return;

            if (!headNode.HasChildren)
                return;

            // Used as a set with null values, matched through the mount-item comparer rather than
            // by reference. Two local children that the comparer treats as equal make Add throw.
            Dictionary<ConfigurationTreeNode, object> localChildren =
                new Dictionary<ConfigurationTreeNode, object>(
                    new ConfigurationTreeNodeMountItemEqualityComparer());

            if (localNode.HasChildren)
            {
                foreach (ConfigurationTreeNode child in localNode.Children)
                    localChildren.Add(child, null);
            }

            foreach (ConfigurationTreeNode child in headNode.Children)
            {
                if (localChildren.ContainsKey(child))
                    continue;

                string childrenCmPath = WorkspacePath.CombineCmPath(relativeCmPath, child.Name);

                // A clashing child is skipped together with its whole subtree, and nothing from it
                // reaches outOfDate.
                if (HasCollisionWithChangedItem(localNode, child))
                    continue;

                ExplodeNewItems(
                    mount,
                    childrenCmPath,
                    child,
                    headNode,
                    outOfDate);
            }
        }

        /// <summary>
        /// Returns true when the head child must be skipped. The cases, in order: the name is
        /// unused by a change in this parent, so false. The change is a different item, or either
        /// side lacks RevInfo, so it is reported as ItemPathAlreadyUsedByChange and true is
        /// returned. The same item as a move source gives false, so processing continues. The same
        /// item at a different revision is reported as ItemAlreadyChanged and gives true. The same
        /// item at the same revision gives true silently.
        /// </summary>
        bool HasCollisionWithChangedItem(
            ConfigurationTreeNode localParentNode,
            ConfigurationTreeNode headChild)
        {
            TreeChangedNode collidedChangedItem;

            // Looks the name up under the local parent's mount and item id, so
            // localParentNode.RevInfo must be non-null.
            if (!mChangedCache.IsNameUsedByChanged(
                    headChild.Name,
                    localParentNode.Mount.Id,
                    localParentNode.RevInfo.ItemId,
                    out collidedChangedItem))
            {
                return false;
            }

            if (!AreSameItems(headChild, collidedChangedItem))
            {
                // A changed item with no RevInfo is still reported, but it cannot be added to the
                // involved items because it has no item id.
                if (collidedChangedItem.RevInfo != null)
                    mInvolvedChangedItems.Add(headChild.Mount.Id, collidedChangedItem.RevInfo.ItemId);

                ReportIssueWithChangedNode(
                    collidedChangedItem,
                    BaseCommandsLocalization.Name.ItemPathAlreadyUsedByChange);
                return true;
            }

            if (collidedChangedItem.MovedSrc)
                return false;

            // This point is reached only after AreSameItems returned true, so both RevInfo values
            // are non-null here.
            if (AreDifferentRevisions(headChild, collidedChangedItem))
            {
                mInvolvedChangedItems.Add(headChild.Mount.Id, collidedChangedItem.RevInfo.ItemId);

                ReportIssueWithChangedNode(
                    collidedChangedItem,
                    BaseCommandsLocalization.Name.ItemAlreadyChanged);
            }

            return true;
        }

        void ExplodeNewItems(
            MountPointWithPath mount,
            string relativeCmPath,
            ConfigurationTreeNode headNode,
            ConfigurationTreeNode headParent,
            OutOfDateItems outOfDate)
        {
            // Nodes without RevInfo are never recorded by SetItemAsAlreadyProcessed, so they pass
            // this check every time they are reached.
            if (IsItemAlreadyProcessed(headNode))
                return;

            // Marks the node before recursing, so the same item reached again through another
            // parent is ignored.
            SetItemAsAlreadyProcessed(headNode);

            bool bIsAlreadyLoaded = IsAlreadyLoaded(headNode);
            bool bIsChanged = IsChanged(headNode);

            // The item is missing from the local tree but present in the changed cache. It is
            // handed off for a conflict check, and its subtree is not walked.
            if (!bIsAlreadyLoaded && bIsChanged)
            {
                ProcessNewItemLocallyDeleted(headNode, headParent);
                return;
            }

            // An item that is already loaded is not added again, but the walk still continues into
            // its children, which may include new items.
            if (!bIsAlreadyLoaded)
                AddNewItem(mount, relativeCmPath, headNode, headParent, outOfDate);

            if (!headNode.HasChildren)
                return;

            if (bIsAlreadyLoaded)
            {
                // If a new changed item is created on the developer and the server
                // for the same path, the LoadedNodes that IProgressControlOperation
                // discovers will provide revinfo 0 (because it is changed), so the
                // revinfo will be obtained from the findwtree command. In this case
                // the childrenCmPath will be different, so here we undo the "wrong"
                // assumption.

                ConfigurationTreeNode currentLocalNode =
                    mLocalTreeCache.Cache.GetConfigurationNode(
                        headNode.Mount.Id, headNode.RevInfo.ItemId);
                relativeCmPath = mLocalTreeCache.Cache.GetMountRelativeCmPath(currentLocalNode);
            }

            // For an xlink, children are placed under a new mount whose path is the xlink's full
            // path, and their relative paths start again at "/". The mount counts as added only
            // when the xlink itself is new.
            if (headNode.IsXlink)
            {
                mount = new MountPointWithPath(
                    headNode.Mount,
                    mount.GetFullCmPath(relativeCmPath));

                relativeCmPath = "/";

                if (!bIsAlreadyLoaded)
                    outOfDate.AddAddedMount(mount);
            }

            foreach (ConfigurationTreeNode child in headNode.Children)
            {
                string childrenCmPath = WorkspacePath.CombineCmPath(relativeCmPath, child.Name);
                ExplodeNewItems(
                    mount, childrenCmPath, child, headNode, outOfDate);
            }
        }

        /// <summary>
        /// Records the item under its parent's item id with Added status. A plain item becomes a
        /// DiffChanged built from its revision. An xlink becomes a DiffXlinkChanged built from its
        /// Xlink, with the revision set afterwards.
        /// </summary>
        static void AddNewItem(
            MountPointWithPath mount,
            string relativeCmPath,
            ConfigurationTreeNode headNode,
            ConfigurationTreeNode headParent,
            OutOfDateItems outOfDate)
        {
            if (!headNode.IsXlink)
            {
                outOfDate.AddAdded(mount, new DiffChanged(
                    headNode.RevInfo,
                    headNode.ItemFsProtection,
                    relativeCmPath,
                    headParent.RevInfo.ItemId,
                    Difference.DiffNodeStatus.Added));
                return;
            }

            DiffXlinkChanged xlinkChanged = new DiffXlinkChanged(
                headNode.Xlink,
                headNode.ItemFsProtection,
                relativeCmPath,
                headParent.RevInfo.ItemId,
                Difference.DiffNodeStatus.Added); 
            xlinkChanged.SetRevisionInfo(headNode.RevInfo);
            outOfDate.AddAdded(mount, xlinkChanged);
        }

        /// <summary>
        /// A directory is always reported as ItemAlreadyChanged. A file whose changed node has no
        /// parent is ignored. A file is also ignored if its changed node keeps the same name under
        /// the same parent item as in head. Any other file is reported as MoveItemAlreadyChanged.
        /// The changed node must exist in the cache, because its Parent is read without a check.
        /// </summary>
        void ProcessNewItemLocallyDeleted(
            ConfigurationTreeNode headNode,
            ConfigurationTreeNode headParent)
        {
            TreeChangedNode changedNode = mChangedCache.GetChangedNode(headNode.Mount.Id, headNode.RevInfo.ItemId);

            if (headNode.IsDirectory)
            {
                mInvolvedChangedItems.Add(headNode.Mount.Id, headNode.RevInfo.ItemId);

                ReportIssueWithChangedNode(
                    changedNode,
                    BaseCommandsLocalization.Name.ItemAlreadyChanged);
                return;
            }

            if (changedNode.Parent == null)
                return;

            // Finds the local node of the changed item's parent, using the head parent's mount id,
            // so that the two parents can be compared by item id.
            ConfigurationTreeNode changedParentNode = mLocalTreeCache.Cache.GetConfigurationNode(
                headParent.Mount.Id, changedNode.Parent.RevInfo.ItemId);

            if (PathHelper.IsSameName(changedNode.Name, headNode.Name) &&
                AreSameItems(changedParentNode, headParent))
            {
                return;
            }

            mInvolvedChangedItems.Add(headNode.Mount.Id, headNode.RevInfo.ItemId);

            ReportIssueWithChangedNode(
                changedNode,
                BaseCommandsLocalization.Name.MoveItemAlreadyChanged);
        }

        bool IsAlreadyLoaded(ConfigurationTreeNode headNode)
        {
            return mLocalTreeCache.Cache.IsAlreadyLoaded(headNode);
        }

        /// <summary>
        /// Fills the localized message with the item's workspace-relative path and reports it with
        /// the full workspace path.
        /// </summary>
        void ReportIssueWithChangedNode(
            TreeChangedNode changedNode,
            BaseCommandsLocalization.Name issueKey)
        {
            string treeChangedPath = mChangedCache.GetRelativeWkPath(changedNode);

            string warningMessage = string.Format(
                BaseCommandsLocalization.GetString(issueKey),
                treeChangedPath);

            ReportMessage(GetWorkspacePath(treeChangedPath), warningMessage);
        }

        string GetWorkspacePath(string relativeWkPath)
        {
            return WorkspacePath.ConcatWorkspacePath(
                mLocalTreeCache.Tree.Name, relativeWkPath);
        }

        /// <summary>
        /// Checks ItemId instead of ObjectId because different Revs imply different ObjectId
        /// but DateModifieds don't have ItemId
        /// </summary>
        bool AreSameItems(ConfigurationTreeNode node, TreeChangedNode changed)
        {
            // If either side lacks RevInfo the items count as different, so a clash with such a
            // changed node is reported as the path already being used.
            if (node.RevInfo == null || changed.RevInfo == null)
                return false;
            return node.RevInfo.ItemId == changed.RevInfo.ItemId;
        }

        /// <summary>
        /// Compares revision ids, not item ids. It assumes both RevInfo values are present.
        /// </summary>
        bool AreDifferentRevisions(ConfigurationTreeNode node, TreeChangedNode changed)
        {
            return node.RevInfo.Id != changed.RevInfo.Id;
        }

        /// <summary>
        /// A null node or a null RevInfo on either side gives false, so a missing local parent
        /// counts as a different parent.
        /// </summary>
        bool AreSameItems(ConfigurationTreeNode local, ConfigurationTreeNode head)
        {
            if (head == null || local == null || local.RevInfo == null || head.RevInfo == null)
                return false;
            return local.RevInfo.ItemId == head.RevInfo.ItemId;
        }

        /// <summary>
        /// A node without RevInfo counts as unchanged.
        /// </summary>
        bool IsChanged(ConfigurationTreeNode headNode)
        {
            if (headNode.RevInfo == null)
                return false;

            return mChangedCache.IsChanged(headNode.Mount.Id, headNode.RevInfo.ItemId);
        }

        /// <summary>
        /// Keyed by mount, then by item id. Every node passed to ExplodeNewItems is recorded, files
        /// as well as directories.
        /// </summary>
        void SetItemAsAlreadyProcessed(ConfigurationTreeNode node)
        {
            if (node.RevInfo == null)
                return;

            Dictionary<long, object> processedDirs;

            if (!mAlreadyProcessedDirectories.TryGetValue(node.Mount.Id, out processedDirs))
            {
                processedDirs = new Dictionary<long, object>();
                mAlreadyProcessedDirectories[node.Mount.Id] = processedDirs;
            }

            processedDirs[node.RevInfo.ItemId] = null;
        }

        bool IsItemAlreadyProcessed(ConfigurationTreeNode node)
        {
            if (node.RevInfo == null)
                return false;

            Dictionary<long, object> processedDirs;

            if (!mAlreadyProcessedDirectories.TryGetValue(node.Mount.Id, out processedDirs))
                return false;

            return processedDirs.ContainsKey(node.RevInfo.ItemId);
        }

        /// <summary>
        /// Always written to the info log. It is added to the warnings list only when a list was
        /// supplied.
        /// </summary>
        void ReportMessage(string path, string message)
        {
            mLog.InfoFormat("{0}. Path: {1}", message, path);

            if (mWarnings == null)
                return;

            mWarnings.Add(new ErrorMessage(path, message));
        }

        List<ErrorMessage> mWarnings;

        OutOfDateCalculator.InvolvedChangedItems mInvolvedChangedItems;

        LazyConfigurationTreeNodeCache mLocalTreeCache;

        TreeChangedNodeCache mChangedCache;

        private Dictionary<MountPointId, Dictionary<long, object>> mAlreadyProcessedDirectories = new Dictionary<MountPointId, Dictionary<long, object>>();

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("Update");
    }

    /// <summary>
    /// Built only through Builder, because the constructor is private.
    /// </summary>
    public class SelectedItemsCache
    {
        SelectedItemsCache(
            Dictionary<MountPointId, Dictionary<object, object>> cache)
        {
            mCache = cache;
        }

        /// <summary>
        /// Ids are stored as boxed long item ids, so the caller must pass a long. A boxed int with
        /// the same value does not match a boxed long key, so it would return false.
        /// </summary>
        public bool IsSelected(MountPointId mountId, object id)
        {
            Dictionary<object, object> cachedRevisions;

            if (!mCache.TryGetValue(mountId, out cachedRevisions))
                return false;

            return cachedRevisions.ContainsKey(id);
        }

        /// <summary>
        /// Returns the live inner dictionary, or null for a mount with no selections, so callers
        /// must check for null and should not change it.
        /// </summary>
        public Dictionary<object, object> GetSelectedItemsByMount(MountPointId mountId)
        {
            Dictionary<object, object> selectedIds;

            if (!mCache.TryGetValue(mountId, out selectedIds))
                return null;

            return selectedIds;
        }

        public class Builder
        {
            /// <summary>
            /// Each path adds its node and all descendants. Paths that overlap just overwrite
            /// entries, because AddNodeToCache uses the indexer.
            /// </summary>
            public static SelectedItemsCache Build(
                WorkspaceInfo wkInfo,
                List<string> paths)
            {
                Dictionary<MountPointId, Dictionary<object, object>> cache =
                    new Dictionary<MountPointId, Dictionary<object, object>>();

                IWorkspaceTreeHandler wkTree = CmConnection.Get().GetWorkspaceTreeHandler();

                foreach (string path in paths)
                    RecursiveAddItemToCache(wkInfo, path, wkTree, cache);

                return new SelectedItemsCache(cache);
            }

            public static SelectedItemsCache BuildForTesting(
                Dictionary<MountPointId, Dictionary<object, object>> cache)
            {
                return new SelectedItemsCache(cache);
            }

            static void RecursiveAddItemToCache(
                WorkspaceInfo wkInfo,
                string path,
                IWorkspaceTreeHandler wkTree,
                Dictionary<MountPointId, Dictionary<object, object>> cache)
            {
                WorkspaceTreeNode wkNodeFromPath = wkTree.GetWorkspaceTree(wkInfo, path, true);

                // A path with no workspace tree node adds nothing and is not treated as an error.
                if (wkNodeFromPath == null)
                    return;

                MountPointWithPath mount = wkTree.GetMountPointFromPath(path);

                RecursiveAddWkTreeNodeToCache(wkTree, wkNodeFromPath, mount.Id, cache);
            }

            static void RecursiveAddWkTreeNodeToCache(
                IWorkspaceTreeHandler wkTree,
                WorkspaceTreeNode node,
                MountPointId mountId,
                Dictionary<MountPointId, Dictionary<object, object>> cache)
            {
                // The node is recorded before its children, and its RevInfo must be non-null.
                AddNodeToCache(node.RevInfo.ItemId, mountId, cache);

                if (!node.HasChildren)
                    return;

                foreach (WorkspaceTreeNode child in node.Children)
                {
                    // A child that is an xlink gets a mount id built from the xlink's GUID and the
                    // parent mount id, and its descendants inherit that id. Nested xlinks
                    // therefore chain their mount ids.
                    MountPointId childMountId =
                        XlinkWorkspaceTreeNode.IsXlinkWkNode(child) ?
                        MountPointId.BuildForXlink(
                            XlinkWorkspaceTreeNode.GetXlink(child).GUID,
                            mountId) :
                        mountId;

                    RecursiveAddWkTreeNodeToCache(
                        wkTree,
                        child,
                        childMountId,
                        cache);
                }
            }

            static void AddNodeToCache(
                long itemId,
                MountPointId mountId,
                Dictionary<MountPointId, Dictionary<object, object>> cache)
            {
                Dictionary<object, object> selectedIds;

                if (!cache.TryGetValue(mountId, out selectedIds))
                {
                    selectedIds = new Dictionary<object, object>();
                    cache.Add(mountId, selectedIds);
                }

                // Uses the indexer, so an item id seen twice does not throw.
                selectedIds[itemId] = null;
            }
        }

        Dictionary<MountPointId, Dictionary<object, object>> mCache;
    }
}
