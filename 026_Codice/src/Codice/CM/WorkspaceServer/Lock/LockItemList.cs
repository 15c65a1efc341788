/*
 * Builds lock requests (ExtendedLockRepItem) from workspace paths, revision infos or changed-tree
 * nodes, and groups them by mount point and then by item id. Each static factory skips revisions
 * that cannot be locked: null, directories, or already checked out. Each factory also fetches the
 * mount point resolver only once the first lockable item shows up. Factories that read the
 * workspace tree hold its reader lock for the whole loop and release it in a finally block. Every
 * item goes through Add, which drops a repeat of the same item at the same path and throws for the
 * same item at two paths or for an added item.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal class LockItemList
    {
        /// <summary>
        /// Passes the workspace changes tree into the calculation, so checked-out nodes are turned
        /// into lock items using the node's own revision.
        /// </summary>
        internal static LockItemList BuildFromCheckedOutItems(
            WorkspaceInfo wkInfo,
            string[] paths)
        {
            return BuildFromItemPaths(wkInfo, paths, true);
        }

        /// <summary>
        /// With no changes tree, GetChangedNode returns null for every path, so only the workspace
        /// tree revision is used, and checked-out or directory revisions are skipped.
        /// </summary>
        internal static LockItemList BuildFromNonCheckedOutItems(
            WorkspaceInfo wkInfo,
            string[] paths)
        {
            return BuildFromItemPaths(wkInfo, paths, false);
        }

        static LockItemList BuildFromItemPaths(
            WorkspaceInfo wkInfo,
            string[] paths,
            bool bFromCheckedOut)
        {
            LockItemList result = new LockItemList();
            IMountPointResolver mountPointResolver = null;

            WorkspaceTree wktree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            // TryCalculateLockRepItem reads the tree through its Unsafe* accessors, so the reader
            // lock spans the whole loop; the finally block releases it even when Add throws.
            wktree.AcquireReaderLock();

            try
            {
                TreeChangedNode changedRoot = null;

                // When bFromCheckedOut is false, changedRoot stays null.
                if (bFromCheckedOut)
                    changedRoot = wktree.UnsafeGetInternalChangesTree(false);

                foreach(string path in paths)
                {
                    ExtendedLockRepItem lockItem;

                    // bSkipCheckedout is false here, so checked-out nodes still yield items; null
                    // copiedRev means no loaded revision is recorded.
                    if (!TryCalculateLockRepItem(
                            wkInfo, path,
                            null, changedRoot,
                            wktree, false, out lockItem))
                    {
                        continue;
                    }

                    // The resolver is requested at most once, and never if no path produces a lock
                    // item.
                    if (mountPointResolver == null)
                        mountPointResolver = WorkspaceTreeHandler.Get().GetMountPointResolver(wkInfo);

                    result.Add(
                        mountPointResolver.GetMountPointFromPath(lockItem.CmPath),
                        lockItem);
                }

                return result;
            }
            finally
            {
                wktree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// paths and revInfos are parallel lists, and revInfos needs at least paths.Count entries.
        /// Each item gets the revision's item id and revision id, with -1 as the loaded revision
        /// id.
        /// </summary>
        internal static LockItemList Build(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            LockItemList result = new LockItemList();
            IMountPointResolver mountPointResolver = null;

            for (int i = 0; i < paths.Count; i++)
            {
                RevisionInfo revInfo = revInfos[i];

                if (!IsLockable(revInfo))
                    continue;

                if (mountPointResolver == null)
                    mountPointResolver = WorkspaceTreeHandler.Get().GetMountPointResolver(wkInfo);

                string cmPath = WorkspacePath.ClientToCM(paths[i], wkInfo.ClientPath);

                result.Add(
                    mountPointResolver.GetMountPointFromPath(cmPath),
                    new ExtendedLockRepItem(
                        revInfo.ItemId, revInfo.Id, -1, cmPath));
            }

            return result;
        }

        /// <summary>
        /// Works like the overload above, but every item goes under the given mount, so no mount
        /// point resolution happens.
        /// </summary>
        internal static LockItemList Build(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            LockItemList result = new LockItemList();

            for (int i = 0; i < paths.Count; i++)
            {
                RevisionInfo revInfo = revInfos[i];

                if (!IsLockable(revInfo))
                    continue;

                string cmPath = WorkspacePath.ClientToCM(paths[i], wkInfo.ClientPath);

                result.Add(
                    mount,
                    new ExtendedLockRepItem(
                        revInfo.ItemId, revInfo.Id, -1, cmPath));
            }

            return result;
        }

        /// <summary>
        /// Each paths[i] is treated as a copy of revInfos[i], which becomes the loaded revision.
        /// Nodes already checked out in the changes tree are skipped because bSkipCheckedout is
        /// true.
        /// </summary>
        internal static LockItemList BuildFromCopiedItems(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            LockItemList result = new LockItemList();
            IMountPointResolver mountPointResolver = null;

            WorkspaceTree wktree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wktree.AcquireReaderLock();

            try
            {
                TreeChangedNode changedRoot = wktree.UnsafeGetInternalChangesTree(false);

                for (int i = 0; i < paths.Count; i++)
                {
                    ExtendedLockRepItem lockItem;

                    if (!TryCalculateLockRepItem(
                            wkInfo, paths[i],
                            revInfos[i], changedRoot,
                            wktree, true, out lockItem))
                    {
                        continue;
                    }

                    if (mountPointResolver == null)
                        mountPointResolver = WorkspaceTreeHandler.Get().GetMountPointResolver(wkInfo);

                    result.Add(
                        mountPointResolver.GetMountPointFromPath(lockItem.CmPath),
                        lockItem);
                }

                return result;
            }
            finally
            {
                wktree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The source revision id comes from the checked-in nodes when they hold the same item,
        /// otherwise from the checkout itself. Example: a checkout with item 10, rev 5, plus a
        /// ciNode with item 10, rev 7, gives sourceRevId 7.
        /// </summary>
        internal static LockItemList Build(
            MountPointWithPath mountPoint,
            List<TreeChangedNode> checkouts,
            WorkspaceTreeNode[] ciNodes)
        {
            LockItemList result = new LockItemList();
            Dictionary<long, long> cacheItemIdRevId = null;

            foreach (TreeChangedNode node in checkouts)
            {
                if (!IsLockable(node.RevInfo))
                    continue;

                // Built lazily, only once a lockable checkout is found; duplicate item ids among
                // the file nodes make Dictionary.Add throw.
                if (cacheItemIdRevId == null)
                    cacheItemIdRevId = BuildItemIdRevIdCacheForFiles(ciNodes);

                long sourceRevId;
                if (!cacheItemIdRevId.TryGetValue(node.RevInfo.ItemId, out sourceRevId))
                {
                    sourceRevId = node.RevInfo.Id;
                }

                result.Add(mountPoint,
                    new ExtendedLockRepItem(
                        node.RevInfo.ItemId,
                        sourceRevId,
                        -1,
                        node.GetCmPath()));
            }

            return result;
        }


        /// <summary>
        /// The mount point is resolved separately for each node's cm path, so checkouts spread
        /// across several mounts are grouped correctly.
        /// </summary>
        internal static LockItemList Build(
            WorkspaceInfo wkInfo,
            IList<TreeChangedNode> checkouts)
        {
            LockItemList result = new LockItemList();
            IMountPointResolver mountPointResolver = null;

            foreach(TreeChangedNode node in checkouts)
            {
                if (!IsLockable(node.RevInfo))
                    continue;

                if (mountPointResolver == null)
                    mountPointResolver = WorkspaceTreeHandler.Get().GetMountPointResolver(wkInfo);

                string cmPath = node.GetCmPath();

                result.Add(
                    mountPointResolver.GetMountPointFromPath(cmPath),
                    new ExtendedLockRepItem(
                        node.RevInfo.ItemId,
                        node.RevInfo.Id,
                        -1,
                        cmPath));
            }

            return result;
        }

        internal static bool IsLockable(RevisionInfo revInfo)
        {
            return revInfo != null &&
                   revInfo.Type != EnumRevisionType.enDirectory &&
                   !revInfo.CheckedOut;
        }

        /// <summary>
        /// Returns the internal map itself, so changes made by the caller affect this list.
        /// </summary>
        internal Dictionary<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>> Dictionary()
        {
            return mList;
        }

        /// <summary>
        /// On success, lockItems is the live Values view of that mount's dictionary.
        /// </summary>
        internal bool TryGetMountPointLocks(
            MountPointWithPath mountPoint,
            out ICollection<ExtendedLockRepItem> lockItems)
        {
            Dictionary<long, ExtendedLockRepItem> outLockItems;

            if (mList.TryGetValue(mountPoint, out outLockItems))
            {
                lockItems = outLockItems.Values;
                return true;
            }

            lockItems = null;
            return false;
        }

        /// <summary>
        /// The per-mount dictionary is created before IsNeeded runs, so if IsNeeded throws on a
        /// mount's first item, an empty entry for that mount stays in mList.
        /// </summary>
        internal void Add(MountPointWithPath mountPoint, ExtendedLockRepItem lockItem)
        {
            Dictionary<long, ExtendedLockRepItem> lockItems;

            if (!mList.TryGetValue(mountPoint, out lockItems))
            {
                lockItems = new Dictionary<long, ExtendedLockRepItem>();
                mList[mountPoint] = lockItems;
            }

            if (!IsNeeded(lockItem, lockItems))
                return;

            lockItems.Add(lockItem.ItemId, lockItem);
        }

        /// <summary>
        /// Decision order is: reject a non-lockable copiedRev, then consult the changed node
        /// (directory or added gives false, copied or checked out builds an item), then the
        /// workspace tree revision, and finally copiedRev alone. If nothing matches, the result is
        /// false with a null lockItem.
        /// </summary>
        internal static bool TryCalculateLockRepItem(
            WorkspaceInfo wkInfo,
            string path,
            RevisionInfo copiedRev,
            TreeChangedNode changedTree,
            WorkspaceTree wkTree,
            bool bSkipCheckedout,
            out ExtendedLockRepItem lockItem)
        {
            lockItem = null;

            if (copiedRev != null && !IsLockable(copiedRev))
                return false;

            string cmPath = WorkspacePath.ClientToCM(path, wkInfo.ClientPath);
            TreeChangedNode node = GetChangedNode(changedTree, cmPath);

            if (node != null)
            {
                if (node.IsDirectory() || node.Added)
                    return false;

                if (bSkipCheckedout &&
                    node.CheckedOut)
                    return false;

                if (node.Copied)
                {
                    // The loaded revision is copiedRev's id, or else the id of the revision the
                    // copy replaced, or else -1.
                    long loadedRevId = copiedRev != null
                        ? copiedRev.Id
                        : node.ReplacedRevInfo != null
                        ? node.ReplacedRevInfo.Id
                        : -1;

                    lockItem = new ExtendedLockRepItem(
                        node.RevInfo.ItemId,
                        node.RevInfo.Id,
                        loadedRevId,
                        cmPath);

                    return true;
                }

                if (node.CheckedOut)
                {
                    lockItem = new ExtendedLockRepItem(
                        node.RevInfo.ItemId,
                        node.RevInfo.Id,
                        copiedRev == null ? -1 : copiedRev.Id,
                        cmPath);

                    return true;
                }
            }

            // Looks the node up by the client path, not cmPath; a checked-out or directory
            // revision found here yields false.
            RevisionInfo rev = GetRevionInfoFromWorkspaceTree(wkTree, path);

            if (rev != null)
            {
                if (!IsLockable(rev))
                    return false;

                lockItem = new ExtendedLockRepItem(
                    rev.ItemId,
                    rev.Id,
                    copiedRev == null ? -1 : copiedRev.Id,
                    cmPath);

                return true;
            }

            // When the path is in neither tree, only a copy source can produce an item, with -1 as
            // the revision id and the copy's id as the loaded one.
            if (copiedRev == null)
                return false;

            lockItem = new ExtendedLockRepItem(
                copiedRev.ItemId,
                -1,
                copiedRev.Id,
                cmPath);

            return true;
        }

        /// <summary>
        /// Returns true for a new item id. Returns false for the same item at the same path, so
        /// repeats are dropped silently. Throws for an item that has neither an item id nor a
        /// loaded revision (both negative).
        /// </summary>
        static bool IsNeeded(
            ExtendedLockRepItem candidate,
            Dictionary<long, ExtendedLockRepItem> lockItems)
        {
            if (candidate.ItemId < 0 && candidate.LoadedRevId < 0)
                throw BuildAddedLockError(candidate);

            ExtendedLockRepItem loadedLock;

            if (!lockItems.TryGetValue(candidate.ItemId, out loadedLock))
                return true;

            // The same item id reached through a different path falls through to the throw below.
            if (loadedLock.CmPath == candidate.CmPath)
                return false;

            throw BuildItemLoadedTwiceError(loadedLock, candidate);
        }

        static TreeChangedNode GetChangedNode(
            TreeChangedNode changedTree,
            string cmPath)
        {
            if (changedTree == null)
                return null;

            return TreeWalker.GetNodeForPath(
                    cmPath,
                    changedTree) as TreeChangedNode;
        }

        /// <summary>
        /// Maps item id to revision id for file nodes only; nodes without a revision are ignored.
        /// </summary>
        static Dictionary<long, long> BuildItemIdRevIdCacheForFiles(
            WorkspaceTreeNode[] nodes)
        {
            Dictionary<long, long> result = new Dictionary<long, long>();

            foreach (WorkspaceTreeNode node in nodes)
            {
                if (node.RevInfo == null ||
                    node.RevInfo.Type == EnumRevisionType.enDirectory)
                    continue;

                result.Add(node.RevInfo.ItemId, node.RevInfo.Id);
            }

            return result;
        }

        static RevisionInfo GetRevionInfoFromWorkspaceTree(WorkspaceTree wkTree, string path)
        {
            WorkspaceTreeNode node = wkTree.UnsafeGetInternalNode(path);

            return node == null ? null : node.RevInfo;
        }

        static CmClientException BuildAddedLockError(ExtendedLockRepItem lockItem)
        {
            return new CmClientException("ADDED_ITEM_CANNOT_BE_LOCKED", lockItem.CmPath);
        }

        static CmException BuildItemLoadedTwiceError(
            ExtendedLockRepItem entry1,
            ExtendedLockRepItem entry2)
        {
            return new CmException("TRYING_TO_LOCK_TWICE", entry1.ItemId, entry1.CmPath, entry2.CmPath);
        }

        /// <summary>
        /// Keyed by mount point, then by item id, so each item is locked at most once per mount.
        /// </summary>
        Dictionary<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>> mList =
            new Dictionary<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>>();
    }
}
