/*
 * Releases item locks on the lock server for a workspace's items, using the repository's lock rule
 * to pick which items are unlocked. Each public overload turns its input (checkouts, or paths with
 * revisions, for one mount point or all) into a LockItemList built from the workspace held in
 * mWkInfo. From there the flow goes either through the per-mount-point loop or straight to
 * DoUnlockItems. In both cases a null lock rule stops the unlock for that repository, and only
 * items that pass the rule's path filter are sent.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal class ItemsUnlocker
    {
        internal ItemsUnlocker(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        internal void UnlockItems(
            MountPointWithPath mountPoint,
            IList<TreeChangedNode> serverCheckouts)
        {
            // A null mount point is rejected before anything else; null or empty checkouts then
            // return quietly without any server call.
            CmAssert.CheckForNullParam(mountPoint);

            if (serverCheckouts == null || serverCheckouts.Count == 0)
                return;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);

            CmAssert.AssertIsNotNull(repInfo, "UnlockItems: Could not get RepInfo");

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            // A null lock rule means this repository has no locking configured, so nothing is
            // unlocked.
            LockRule lockRule = itemHandler.GetLockRule(repInfo.Name);

            if (lockRule == null)
                return;

            LockItemList localLockItems = LockItemList.Build(
                mWkInfo, mountPoint, serverCheckouts);

            ICollection<ExtendedLockRepItem> locks;

            // Only the locks stored under this mount point are unlocked; if the list has no entry
            // for it, the method does nothing.
            if (localLockItems.TryGetMountPointLocks(mountPoint, out locks))
                DoUnlockItems(mountPoint, locks, itemHandler, lockRule);
        }

        internal void UnlockItems(IList<TreeChangedNode> checkouts)
        {
            // Same early exit as the mount-point overload. The list is built across every mount
            // point the checkouts belong to, and the LockItemList overload then handles each one.
            if (checkouts == null || checkouts.Count == 0)
                return;

            LockItemList localLockItems = LockItemList.Build(
                mWkInfo, checkouts);

            UnlockItems(localLockItems);
        }

        internal void UnlockItems(
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            // No null or empty check happens here; the inputs go straight to LockItemList.Build.
            LockItemList localLockItemlist = LockItemList.Build(mWkInfo, paths, revInfos);

            UnlockItems(localLockItemlist);
        }

        internal void UnlockMountItems(
            MountPointWithPath mount,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            // Like the overload above, but the list is limited to the given mount point.
            LockItemList localLockItemlist = LockItemList.Build(mWkInfo, mount, paths, revInfos);

            UnlockItems(localLockItemlist);
        }

        /// <summary>
        /// Mount points with no entries are skipped. A mount point whose repository has no lock
        /// rule is skipped too; later mount points are still unlocked.
        /// </summary>
        internal void UnlockItems(LockItemList localLockItemlist)
        {
            foreach (KeyValuePair<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>> entry in
                     localLockItemlist.Dictionary())
            {
                if (entry.Value.Count == 0)
                    continue;

                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(entry.Key.RepSpec.Server);

                LockRule lockRule = itemHandler.GetLockRule(entry.Key.RepSpec.Name);

                if (lockRule == null)
                    continue;

                // The call has no return value, so it works on the lock items themselves. It runs
                // before DoUnlockItems so the path filter and the server both see the converted
                // paths.
                ServerPathConverter.ConvertLocalPathsToServerPaths(
                    mWkInfo, entry.Key, entry.Value.Values);

                DoUnlockItems(entry.Key, entry.Value.Values, itemHandler, lockRule);
            }
        }

        void DoUnlockItems(
            MountPointWithPath mountPoint,
            ICollection<ExtendedLockRepItem> locks,
            IItemHandler itemHandler,
            LockRule lockRule)
        {
            // The repository is resolved again here because the unlock request needs its Id, not
            // just the spec.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);

            CmAssert.AssertIsNotNull(repInfo, "DoUnlockItems: Could not get RepInfo");

            // Items outside the lock rule's paths are dropped. If none remain, the method returns
            // without contacting the lock server.
            List<ExtendedLockRepItem> filteredLocks =
                LockItemsFilterer.FilterByPath(lockRule, locks);

            if (filteredLocks.Count == 0)
                return;

            // The request goes to the lock server named by the rule, carrying the filtered items
            // converted to LockRepItem.
            itemHandler.UnlockItems(
                repInfo.Id,
                lockRule.LockServer,
                ExtendedLockRepItemConverter.ConvertExtendedLockRepItemToLockRepItem(filteredLocks));
        }

        /// <summary>
        /// The workspace that every LockItemList is built from and whose local paths are converted.
        /// </summary>
        WorkspaceInfo mWkInfo;
    }
}
