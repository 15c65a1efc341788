/*
 * Locks and unlocks workspace items on the server according to the repository's lock rule. Items
 * are grouped by mount point into a LockItemList. GetLockInfo turns each group into a LockInfo
 * holding the repository, the branch id and the remaining items; it returns null when there is no
 * lock rule, when the working branch is excluded, or when no path passes the rule's filter.
 * ItemsLocker locks every group in order and undoes groups already locked if a later one throws.
 * ConditionalItemsLocker instead drops items that are out of date or already locked and records
 * them by local path. EditLocks releases locks or marks them as checked in, and
 * LockExcludeBranches matches branch names against wildcard patterns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.Lock
{
    /// <summary>
    /// Locks as many of the given paths as the server accepts. Items the server rejects as out of
    /// date or already locked are removed from their group and recorded in FailedLocksPaths under
    /// the caller's local path. Any other error reverts every group already locked and is rethrown.
    /// </summary>
    internal static class ConditionalItemsLocker
    {
        internal static ConditionalLockResult TryToLock(
            WorkspaceInfo wkInfo,
            IList<string> paths)
        {
            // Shared by both steps: BuildLockItemList fills it with the local path for each item
            // id, and the lock step reads it to map server rejections back to the caller's paths.
            Dictionary<MountPointWithPath, MountMappings> mappingsByMount =
                new Dictionary<MountPointWithPath, MountMappings>();

            LockItemList localLockItems = BuildLockItemList(
                wkInfo, paths, mappingsByMount);

            return TryToLock(wkInfo, localLockItems, mappingsByMount);
        }

        /// <summary>
        /// A path that TryCalculateLockRepItem rejects is skipped silently, so it shows up neither
        /// in the locks nor in the failures. The workspace tree reader lock covers the whole loop
        /// and is released in the finally block even if a call throws.
        /// </summary>
        static LockItemList BuildLockItemList(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            Dictionary<MountPointWithPath, MountMappings> mappingsByMount)
        {
            LockItemList localLockItems = new LockItemList();

            // Fetched lazily, so empty input, or input where every path is skipped, never asks for
            // a resolver.
            IMountPointResolver mountPointResolver = null;

            WorkspaceTree workspaceTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            workspaceTree.AcquireReaderLock();

            try
            {
                // The changes tree is only read inside the try, while the reader lock is held.
                TreeChangedNode internalChanges = workspaceTree.UnsafeGetInternalChangesTree(false);

                foreach (string path in paths)
                {
                    ExtendedLockRepItem item;

                    if (!LockItemList.TryCalculateLockRepItem(
                            wkInfo, path, null, internalChanges,
                            workspaceTree, true, out item))
                        continue;

                    if (mountPointResolver == null)
                        mountPointResolver = WorkspaceTreeHandler.Get().GetMountPointResolver(wkInfo);

                    MountPointWithPath mount = mountPointResolver.GetMountPointFromPath(item.CmPath);

                    MountMappings mappings;
                    // One MountMappings per mount, created when the first item of that mount
                    // appears.
                    if (!mappingsByMount.TryGetValue(mount, out mappings))
                    {
                        mappings = new MountMappings();
                        mappingsByMount.Add(mount, mappings);
                    }

                    // Uses the indexer, so if two paths resolve to the same item id, the later
                    // path replaces the earlier one.
                    mappings.PathByItemId[item.ItemId] = path;

                    localLockItems.Add(mount, item);
                }

                return localLockItems;
            }
            finally
            {
                workspaceTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Each mount group becomes a LockInfo; a null LockInfo means nothing to lock for that
        /// mount, and the group is skipped. Any exception, including one from GetLockInfo for a
        /// later mount, first undoes every group already in result.LockedItems and then propagates,
        /// so the caller never keeps partial locks from a failed call.
        /// </summary>
        static ConditionalLockResult TryToLock(
            WorkspaceInfo wkInfo,
            LockItemList localLockItems,
            Dictionary<MountPointWithPath, MountMappings> mappingsByMount)
        {
            ConditionalLockResult result = new ConditionalLockResult();

            try
            {
                foreach (KeyValuePair<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>>
                             pair in localLockItems.Dictionary())
                {
                    ItemsLocker.LockInfo lockInfo = ItemsLocker.GetLockInfo(
                        wkInfo, pair.Key, pair.Value.Values);
                    if (lockInfo == null)
                        continue;

                    // Every mount key in the lock list was added to mappingsByMount in
                    // BuildLockItemList before its item, so this lookup finds an entry.
                    TryToLock(wkInfo, lockInfo, mappingsByMount[pair.Key], result);
                }
            }
            catch
            {
                ItemsLocker.RevertLocked(result.LockedItems);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Retry loop for one group: each recognised rejection removes the offending items from
        /// lockInfo.LockItems and the lock is tried again with the rest. For example, with items A,
        /// B and C where the server reports A out of date, A's path is recorded and B and C are
        /// retried; on success the LockInfo, now holding only B and C, is added to LockedItems. If
        /// filtering empties the group, the loop ends with nothing recorded and no exception.
        /// </summary>
        static void TryToLock(
            WorkspaceInfo wkInfo,
            ItemsLocker.LockInfo lockInfo,
            MountMappings mappings,
            ConditionalLockResult result)
        {
            while (lockInfo.LockItems.Length > 0)
            {
                try
                {
                    ItemsLocker.LockItems(wkInfo, lockInfo);
                    result.LockedItems.Add(lockInfo);
                    return;
                }
                catch (CmException ex)
                {
                    if (ex.KeyMessage == "ITEM_LOCK_OUT_OF_DATE")
                    {
                        // The filter returns false when it removed nothing or could not map an
                        // item to a path; rethrowing then keeps the loop from retrying the same
                        // request forever.
                        if (TryFilterOutOfDateItem(ex, lockInfo, mappings.PathByItemId, result.FailedLocksPaths))
                            continue;

                        throw;
                    }

                    // The two smart-lock out-of-date keys are handled exactly like the plain
                    // out-of-date key: the exception's first argument names the rejected server
                    // path.
                    if (ex.KeyMessage == "ITEM_SMART_LOCK_RETAINED_OUT_OF_DATE"
                        || ex.KeyMessage == "ITEM_SMART_LOCK_DIFFERENT_BRANCH_OUT_OF_DATE")
                    {
                        if (TryFilterOutOfDateItem(ex, lockInfo, mappings.PathByItemId, result.FailedLocksPaths))
                            continue;

                        throw;
                    }

                    // This rejection does not name items by id, so the filter asks the server for
                    // its current locks to find out which items to drop.
                    if (ex.KeyMessage == "ITEMS_ALREADY_LOCKED")
                    {
                        if (TryFilterAlreadyLockedItems(ex, lockInfo, mappings, result.FailedLocksPaths))
                            continue;

                        throw;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Takes the exception's first argument as a server path and drops every item whose CmPath
        /// equals it exactly, case-sensitively, recording each one with the same exception. Returns
        /// false if no item matches or if a matching item has no local path. In that case LockItems
        /// stays unchanged, although failures added earlier in the loop remain in failedLocksPaths.
        /// </summary>
        static bool TryFilterOutOfDateItem(
            CmException outOfDateEx,
            ItemsLocker.LockInfo lockInfo,
            Dictionary<long, string> pathByItemId,
            Dictionary<string, CmException> failedLocksPaths)
        {
            string filterPath = (string)outOfDateEx.GetExceptionArguments()[0];

            List<ExtendedLockRepItem> filteredLocks =
                new List<ExtendedLockRepItem>(lockInfo.LockItems.Length);

            foreach (ExtendedLockRepItem item in lockInfo.LockItems)
            {
                if (item.CmPath != filterPath)
                {
                    filteredLocks.Add(item);
                    continue;
                }

                if (!TryAddFailedLockPath(outOfDateEx, item, pathByItemId, failedLocksPaths))
                    return false;
            }

            if (filteredLocks.Count == lockInfo.LockItems.Length)
                return false;

            // Replacing the array on the shared LockInfo means the retry, the entry later stored
            // in LockedItems and any revert all cover only the remaining items.
            lockInfo.LockItems = filteredLocks.ToArray();
            return true;
        }

        /// <summary>
        /// Maps item ids to GUIDs, lists every item currently locked on the server, and keeps the
        /// items not in that set. Each dropped item gets its own ITEM_ALREADY_LOCKED error built
        /// from its line in the original message. Returns false when no item was dropped or when
        /// one cannot be mapped to a path.
        /// </summary>
        static bool TryFilterAlreadyLockedItems(
            CmException itemsAlreadyLockedEx,
            ItemsLocker.LockInfo lockInfo,
            MountMappings mappings,
            Dictionary<string, CmException> failedLocksPaths)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(lockInfo.RepInfo.Server);

            // Filled once per mount, from the items left at the first already-locked rejection;
            // later retries hold only a subset of those items, so the cached mapping still covers
            // them.
            if (mappings.ItemIdByGuid.Count == 0)
                FillItemGuidMapping(lockInfo, mappings.ItemIdByGuid, itemHandler);

            // When the repository has no lock rule, this is an empty set; nothing is dropped,
            // false is returned and the caller rethrows.
            Dictionary<long, object> lockedItems = GetLockedItemsIds(
                lockInfo.RepInfo, mappings.ItemIdByGuid, itemHandler);

            List<ExtendedLockRepItem> filteredLocks =
                new List<ExtendedLockRepItem>(lockInfo.LockItems.Length);

            foreach (ExtendedLockRepItem item in lockInfo.LockItems)
            {
                if (!lockedItems.ContainsKey(item.ItemId))
                {
                    filteredLocks.Add(item);
                    continue;
                }

                // BuildItemAlreadyLockedError yields null when no message line starts with the
                // item's path; the path is then recorded with a null exception.
                if (!TryAddFailedLockPath(
                        BuildItemAlreadyLockedError(itemsAlreadyLockedEx, item.CmPath),
                        item, mappings.PathByItemId, failedLocksPaths))
                {
                    return false;
                }
            }

            if (filteredLocks.Count == lockInfo.LockItems.Length)
                return false;

            lockInfo.LockItems = filteredLocks.ToArray();
            return true;
        }

        /// <summary>
        /// Maps the item back to the local path the caller passed. Returns false for an unknown
        /// item id, which makes both filters give up so the caller rethrows. Dictionary.Add throws
        /// for a path that is already recorded; that exception is not a CmException, so the outer
        /// TryToLock reverts all locked groups.
        /// </summary>
        static bool TryAddFailedLockPath(
            CmException ex,
            ExtendedLockRepItem item,
            Dictionary<long, string> pathByItemId,
            Dictionary<string, CmException> failedLocksPaths)
        {
            string path;

            if (!pathByItemId.TryGetValue(item.ItemId, out path))
                return false;

            failedLocksPaths.Add(path, ex);

            return true;
        }

        /// <summary>
        /// Makes one server call for all item ids and relies on the returned GUID array having the
        /// same order as the ids. For example, ids [12, 40] returning [g1, g2] gives g1→12 and
        /// g2→40.
        /// </summary>
        static void FillItemGuidMapping(
            ItemsLocker.LockInfo lockInfo,
            Dictionary<Guid, long> itemIdByGuidMapping,
            IItemHandler itemHandler)
        {
            long[] itemIds = new long[lockInfo.LockItems.Length];

            int i = 0;
            foreach (ExtendedLockRepItem item in lockInfo.LockItems)
                itemIds[i++] = item.ItemId;

            Guid[] guids = itemHandler.GetObjectGuids(
                lockInfo.RepInfo.Id,
                new LongArray(itemIds));

            for (i = 0; i < itemIds.Length; i++)
                itemIdByGuidMapping[guids[i]] = itemIds[i];
        }

        /// <summary>
        /// Returns the set of this mount's item ids that currently hold a lock; the values are
        /// unused nulls. Locks whose GUID is not in the mapping belong to other items and are
        /// ignored. When there is no lock rule, the set is empty.
        /// </summary>
        static Dictionary<long, object> GetLockedItemsIds(
            RepositoryInfo repInfo,
            Dictionary<Guid, long> itemIdByGuidMapping,
            IItemHandler itemHandler)
        {
            Dictionary<long, object> lockedItemsIds = new Dictionary<long, object>();

            LockRule lockRule = itemHandler.GetLockRule(repInfo.Name);

            if (lockRule == null)
                return lockedItemsIds;

            ILockHandler lockHandler = CmConnection.Get().GetLockHandler(repInfo.Server);

            IList<LockInfo> allLocks = lockHandler.ListAllLocks(ListLockOptions.OnlyLocked);

            long lockedItemId;
            foreach (var lockInfo in allLocks)
            {
                if (!itemIdByGuidMapping.TryGetValue(lockInfo.ItemGuid, out lockedItemId))
                    continue;

                lockedItemsIds.Add(lockedItemId, null);
            }

            return lockedItemsIds;
        }

        /// <summary>
        /// Scans the message line by line and uses the first line that starts with the path,
        /// ignoring case. The rest of that line, trimmed, becomes the owner text. For example, path
        /// "/a.txt" and line "/a.txt   user1" give owner "user1". Returns null when no line
        /// matches.
        /// </summary>
        static CmException BuildItemAlreadyLockedError(
            CmException itemsAlreadyLockedEx, string cmPath)
        {
            using (StringReader reader = new StringReader(itemsAlreadyLockedEx.Message))
            {
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!line.StartsWith(cmPath, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    string owner = line.Substring(cmPath.Length).Trim();

                    return new CmClientException(
                        "ITEM_ALREADY_LOCKED",
                        cmPath, owner);
                }
            }

            return null;
        }

        /// <summary>
        /// Per-mount caches used while handling rejections: local path by item id, and item id by
        /// GUID.
        /// </summary>
        class MountMappings
        {
            internal Dictionary<long, string> PathByItemId = new Dictionary<long, string>();
            internal Dictionary<Guid, long> ItemIdByGuid = new Dictionary<Guid, long>();
        }
    }

    /// <summary>
    /// LockedItems holds the groups actually locked, each with its final item array;
    /// FailedLocksPaths maps each rejected local path to its error.
    /// </summary>
    internal class ConditionalLockResult
    {
        internal List<ItemsLocker.LockInfo> LockedItems = new List<ItemsLocker.LockInfo>();
        internal Dictionary<string, CmException> FailedLocksPaths = new Dictionary<string, CmException>();
    }

    public static class ExtendedLockRepItemConverter
    {
        /// <summary>
        /// A CopiedRevId of -1 means the item has no copied revision. Returns true at the first
        /// item with any other value, and false for an empty list.
        /// </summary>
        public static bool ContainsCopiedItems(
            IList<ExtendedLockRepItem> items)
        {
            foreach (ExtendedLockRepItem item in items)
            {
                if (item.CopiedRevId != -1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the older request form: branch and workspace name are kept, and each item is
        /// reduced to its item id, loaded revision and path.
        /// </summary>
        public static LockRepSource ConvertExtendedLockRepSourceToLockRepSource(
            ExtendedLockRepSource lockSource)
        {
            return new LockRepSource() {
                BranchId = lockSource.BranchId,
                WorkspaceName = lockSource.WorkspaceName,
                LockItems = ConvertExtendedLockRepItemToLockRepItem(lockSource.LockItems)
            };
        }

        /// <summary>
        /// Output has the same length and order as the input. Only ItemId, LoadedRevId and CmPath
        /// are carried over, so copied revision ids are lost, which is why copied items cannot use
        /// this form when locking.
        /// </summary>
        internal static LockRepItem[] ConvertExtendedLockRepItemToLockRepItem(
            IList<ExtendedLockRepItem> items)
        {
            LockRepItem[] lockItems = new LockRepItem[items.Count];
            RevisionInfo revInfo = new RevisionInfo();
            for (int i = 0; i < items.Count; i++)
            {
                ExtendedLockRepItem item = items[i];
                revInfo.ItemId = item.ItemId;
                revInfo.Id = item.LoadedRevId;

                lockItems[i] = new LockRepItem(revInfo, item.CmPath);
            }
            return lockItems;
        }
    }

    /// <summary>
    /// All-or-nothing locking: each public entry builds a LockItemList from paths in its own way,
    /// GetLockInfos evaluates every mount group, and DoLock locks the groups, reverting earlier
    /// ones if a later one fails.
    /// </summary>
    public class ItemsLocker
    {
        WorkspaceInfo mWkInfo;

        internal ItemsLocker(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        internal void LockCheckedoutItems(string[] paths)
        {
            LockItemList localLockItems = LockItemList.BuildFromCheckedOutItems(mWkInfo, paths);
            LockItems(localLockItems);
        }

        internal void LockNonCheckedOutItems(string[] paths)
        {
            LockItemList localLockItems = LockItemList.BuildFromNonCheckedOutItems(mWkInfo, paths);
            LockItems(localLockItems);
        }

        internal void LockCopiedItems(IList<string> paths, IList<RevisionInfo> revInfos)
        {
            LockItemList localLockItems = LockItemList.BuildFromCopiedItems(mWkInfo, paths, revInfos);
            LockItems(localLockItems);
        }

        internal void LockItems(LockItemList localLockItems)
        {
            List<LockInfo> lockInfos = GetLockInfos(localLockItems);
            DoLock(lockInfos);
        }

        /// <summary>
        /// Returns null for an empty group, a repository without a lock rule, an excluded working
        /// branch, or a group where no item passes the rule's path filter. The item paths are
        /// converted to server form before FilterByPath, so both the filter and the later server
        /// call work on the converted paths.
        /// </summary>
        internal static LockInfo GetLockInfo(
            WorkspaceInfo wkInfo,
            MountPointWithPath mountPoint,
            ICollection<ExtendedLockRepItem> locks)
        {
            if (locks.Count == 0) return null;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);
            CmAssert.AssertIsNotNull(repInfo, "DoLockItems: Could not get RepInfo");

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            LockRule lockRule = itemHandler.GetLockRule(repInfo.Name);
            if (lockRule == null)
                return null;

            BranchInfo wkBranch = CheckoutBranchSolver.Get(wkInfo)
                .GetWorkingBranchWithBranchExpansionByMount(mountPoint);
            if (LockExcludeBranches.IsExcludedBranch(wkBranch, lockRule))
                return null;

            ServerPathConverter.ConvertLocalPathsToServerPaths(wkInfo, mountPoint, locks);

            List<ExtendedLockRepItem> filteredLocks = LockItemsFilterer.FilterByPath(lockRule, locks);
            if (filteredLocks.Count == 0) return null;

            // Only the first remaining item is checked; every item in the group belongs to the
            // same mount point.
            CheckIsUnderModifiableXlink(wkInfo, filteredLocks[0]);

            // -1 is sent when no working branch could be resolved.
            long brId = wkBranch != null ? wkBranch.Id : -1;

            return new LockInfo(repInfo, brId, filteredLocks.ToArray());
        }

        /// <summary>
        /// Undoes each group with EditLockType.Undo and branch id -1, using the group's current
        /// LockItems. An exception from one undo stops the remaining undos.
        /// </summary>
        internal static void RevertLocked(List<LockInfo> lockInfosOk)
        {
            foreach (LockInfo lockInfo in lockInfosOk)
            {
                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(lockInfo.RepInfo.Server);
                itemHandler.EditLockedItems(lockInfo.RepInfo.Id, -1,
                    ExtendedLockRepItemConverter.ConvertExtendedLockRepItemToLockRepItem(lockInfo.LockItems),
                    EditLockType.Undo);
            }
        }

        /// <summary>
        /// Sends one lock request for a group. When the server does not support the extended call,
        /// it falls back to the older LockItems call, unless copied items are present, because the
        /// older form cannot carry their copied revisions. An ITEMS_ALREADY_LOCKED error has its
        /// message argument rewritten before it is rethrown.
        /// </summary>
        internal static void LockItems(
            WorkspaceInfo wkInfo,
            LockInfo lockInfo)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(lockInfo.RepInfo.Server);

            ExtendedLockRepSource lockSource = new ExtendedLockRepSource();
            lockSource.BranchId = lockInfo.BranchId;
            // Workspace name and id joined by a colon; RemoveWkIdFromWkName later strips the id
            // part from server messages.
            lockSource.WorkspaceName = wkInfo.Name + ":" + wkInfo.Id.ToString();
            lockSource.LockItems = lockInfo.LockItems;

            // Tracked before the attempt, so the event is recorded even when the lock fails.
            TrackFeatureUseEvent.For(lockInfo.RepInfo.GetRepSpec(), "lock");

            try
            {
                try
                {
                    itemHandler.LockExtendedItems(lockInfo.RepInfo.Id, lockSource, LockOptions.None);
                }
                catch (Exception ex)
                {
                    // Only a not-supported-method error triggers the fallback; every other error
                    // is rethrown unchanged.
                    if (!NotSupportedMethod.IsNotSupportedMethodError(ex))
                        throw;

                    if (ExtendedLockRepItemConverter.ContainsCopiedItems(lockSource.LockItems))
                        throw new CmClientException("LOCK_COPIED_ITEMS_NOT_SUPPORTED",
                            lockInfo.RepInfo.Server);

                    itemHandler.LockItems(lockInfo.RepInfo.Id,
                        ExtendedLockRepItemConverter.ConvertExtendedLockRepSourceToLockRepSource(lockSource));
                }
            }
            catch (CmException ex)
            {
                if (ex.KeyMessage == "ITEMS_ALREADY_LOCKED")
                {
                    // The element is replaced inside the exception's own argument array, so the
                    // rethrown exception carries the rewritten text.
                    ex.GetExceptionArguments()[0] = RemoveWkIdFromWkName(
                        (string)ex.GetExceptionArguments()[0]);
                }

                throw;
            }
        }

        /// <summary>
        /// On each non-empty line, removes the text from the first colon after "(wk:" up to "
        /// owner:". For example, "x (wk:name:123 owner:user1)" becomes "x (wk:name owner:user1)".
        /// Each non-empty line must contain "(wk:" before " owner:". Empty lines are kept, and
        /// every output line, the last included, ends with a newline.
        /// </summary>
        public static string RemoveWkIdFromWkName(string locksMessage)
        {
            StringBuilder fixedMsg = new StringBuilder();

            using (StringReader reader = new StringReader(locksMessage))
            {
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line == string.Empty)
                    {
                        fixedMsg.AppendLine(line);
                        continue;
                    }

                    int start = line.IndexOf("(wk:") + "(wk:".Length;
                    int end = line.IndexOf(" owner:");
                    int colon = line.IndexOf(':', start, end - start);

                    if (colon > -1)
                        line = line.Remove(colon, end - colon);

                    fixedMsg.AppendLine(line);
                }
            }

            return fixedMsg.ToString();
        }

        /// <summary>
        /// Takes the text after the last "owner:" and cuts it at the last ")" in that remainder.
        /// For example, "... owner:user1)" gives "user1".
        /// </summary>
        public static string ExtractSeidInfoFromLockMessage(string lockMessage)
        {
            string ownerStr = "owner:";
            int msgStart = lockMessage.LastIndexOf(ownerStr) + ownerStr.Length;
            string ownerMsg = lockMessage.Substring(msgStart);
            string seidInfo = ownerMsg.Substring(0, ownerMsg.LastIndexOf(")"));
            return seidInfo;
        }

        /// <summary>
        /// Every group is evaluated, including the rule lookups and the xlink check, before any
        /// lock is sent. A failure here therefore leaves nothing locked.
        /// </summary>
        List<LockInfo> GetLockInfos(LockItemList localLockItems)
        {
            List<LockInfo> lockInfos = new List<LockInfo>();

            foreach (KeyValuePair<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>>
                pair in localLockItems.Dictionary())
            {
                LockInfo lockInfo = GetLockInfo(mWkInfo, pair.Key, pair.Value.Values);
                if (lockInfo == null) continue;

                lockInfos.Add(lockInfo);
            }
            return lockInfos;
        }

        /// <summary>
        /// Locks the groups in order. On failure, only the groups that succeeded are reverted; the
        /// failing group was never added to lockInfosOk.
        /// </summary>
        void DoLock(List<LockInfo> lockInfos)
        {
            List<LockInfo> lockInfosOk = new List<LockInfo>();

            try
            {
                foreach (LockInfo lockInfo in lockInfos)
                {
                    LockItems(mWkInfo, lockInfo);
                    lockInfosOk.Add(lockInfo);
                }
            }
            catch
            {
                RevertLocked(lockInfosOk);
                throw;
            }
        }

        static void CheckIsUnderModifiableXlink(
            WorkspaceInfo wkInfo,
            ExtendedLockRepItem filteredLock)
        {
            WorkspaceTreeOperations wkTreeOps = new WorkspaceTreeOperations(wkInfo);

            string wkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, filteredLock.CmPath, System.IO.Path.DirectorySeparatorChar);

            wkTreeOps.CheckIsUnderModifiableXlink(wkPath);
        }

        /// <summary>
        /// Mutable on purpose: ConditionalItemsLocker replaces LockItems while retrying, and
        /// reverts use the array as it stands.
        /// </summary>
        internal class LockInfo
        {
            internal RepositoryInfo RepInfo;
            internal long BranchId;
            internal ExtendedLockRepItem[] LockItems;

            internal LockInfo(
                RepositoryInfo repInfo,
                long branchId,
                ExtendedLockRepItem[] lockItems)
            {
                RepInfo = repInfo;
                BranchId = branchId;
                LockItems = lockItems;
            }
        }
    }

    /// <summary>
    /// Releases locks (Undo) or marks them as checked in, skipping repositories without a lock rule
    /// and branches the rule excludes.
    /// </summary>
    internal class EditLocks
    {
        WorkspaceInfo mWkInfo;

        internal EditLocks(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Returns without a server call when there are no server checkouts, no lock rule, an
        /// excluded branch, or no items for this mount. branch must not be null: IsExcludedBranch
        /// accepts null, but branch.Id is read afterwards.
        /// </summary>
        internal void UnlockItemsAfterCheckin(
            MountPointWithPath mountPoint,
            BranchInfo branch,
            List<TreeChangedNode> serverCheckouts,
            WorkspaceTreeNode[] ciNodes)
        {
            CmAssert.CheckForNullParam(mountPoint);

            if (serverCheckouts == null || serverCheckouts.Count == 0)
                return;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);
            CmAssert.AssertIsNotNull(repInfo, "UnlockItems: Could not get RepInfo");

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            LockRule lockRule = itemHandler.GetLockRule(repInfo.Name);
            if (lockRule == null)
                return;

            if (LockExcludeBranches.IsExcludedBranch(branch, lockRule))
                return;

            LockItemList localLockItems = LockItemList.Build(mountPoint, serverCheckouts, ciNodes);

            if (!localLockItems.TryGetMountPointLocks(mountPoint, out ICollection<ExtendedLockRepItem> locks))
                return;

            DoEditLockedItems(
                mountPoint, branch.Id, locks, itemHandler, lockRule, EditLockType.Checkin);
        }

        internal void UnlockItems(IList<TreeChangedNode> checkouts)
        {
            if (checkouts == null || checkouts.Count == 0)
                return;

            LockItemList localLockItemlist = LockItemList.Build(mWkInfo, checkouts);
            UnlockItems(localLockItemlist);
        }

        internal void UnlockItems(IList<string> paths, IList<RevisionInfo> revInfos)
        {
            LockItemList localLockItemlist = LockItemList.Build(mWkInfo, paths, revInfos);
            UnlockItems(localLockItemlist);
        }

        internal void UnlockMountItems(MountPointWithPath mount, IList<string> paths, IList<RevisionInfo> revInfos)
        {
            LockItemList localLockItemlist = LockItemList.Build(mWkInfo, mount, paths, revInfos);
            UnlockItems(localLockItemlist);
        }

        /// <summary>
        /// Resolves the working branch for each mount and undoes its locks. If the mount point is
        /// no longer valid, it retries with the mount looked up by id, and rethrows if that lookup
        /// finds nothing.
        /// </summary>
        internal void UnlockItems(LockItemList localLockItemlist)
        {
            foreach (KeyValuePair<MountPointWithPath, Dictionary<long, ExtendedLockRepItem>>
                     pair in localLockItemlist.Dictionary())
            {
                BranchInfo branch;
                try
                {
                    branch = WorkspaceTreeHandler.Get().TryGetWorkingBranch(mWkInfo, pair.Key);
                }
                catch (InvalidMountPointException)
                {
                    // at this point the mount-point has been removed from the DB
                    // so the logic of Get().TryGetWorkingBranch(WkInfo, MountPoint)
                    // can not be used.
                    // we extract the branch from TryGetWorkingBranch(WkInfo, MountId)
                    MountPointWithPath mount = WorkspaceTreeHandler.Get().GetMountPointFromId(mWkInfo, pair.Key.Id, false);
                    if (mount == null)
                        throw;
                    branch = WorkspaceTreeHandler.Get().TryGetWorkingBranch(mWkInfo, mount);
                }
                catch (CmSecurityException ex)
                {
                    mLog.ErrorFormat(
                        "The branch for mountpoint '{0}' couldn't be retrieved. Error: {1}",
                        pair.Key.MountPath,
                        ex.Message);
                    // With a null branch, the id -1 is sent and the exclusion check never matches,
                    // so the locks are still undone.
                    branch = null;
                }

                EditLockedItems(
                    pair.Key, branch, pair.Value.Values, EditLockType.Undo);
            }
        }

        /// <summary>
        /// Returns without a server call for no items, no lock rule or an excluded branch. Item
        /// paths are converted to server form before DoEditLockedItems applies the rule's path
        /// filter.
        /// </summary>
        internal void EditLockedItems(
            MountPointWithPath mount,
            BranchInfo branch,
            ICollection<ExtendedLockRepItem> items,
            EditLockType editLockType)
        {
            if (items.Count == 0) return;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(mount.RepSpec.Server);

            LockRule lockRule = itemHandler.GetLockRule(mount.RepSpec.Name);
            if (lockRule == null)
                return;

            if (LockExcludeBranches.IsExcludedBranch(branch, lockRule))
                return;

            ServerPathConverter.ConvertLocalPathsToServerPaths(mWkInfo, mount, items);

            long brId = -1;
            if (branch != null)
                brId = branch.Id;

            DoEditLockedItems(mount, brId, items, itemHandler, lockRule, editLockType);
        }

        /// <summary>
        /// Resolves the repository again from the mount's spec to get its id. Only items that pass
        /// the rule's path filter are sent, and nothing is sent when none pass.
        /// </summary>
        void DoEditLockedItems(
            MountPointWithPath mountPoint,
            long brId,
            ICollection<ExtendedLockRepItem> locks,
            IItemHandler itemHandler,
            LockRule lockRule,
            EditLockType editLockType)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);
            CmAssert.AssertIsNotNull(repInfo, "DoUnlockItems: Could not get RepInfo");

            List<ExtendedLockRepItem> filteredLocks = LockItemsFilterer.FilterByPath(lockRule, locks);
            if (filteredLocks.Count == 0) return;

            itemHandler.EditLockedItems(repInfo.Id, brId,
                ExtendedLockRepItemConverter.ConvertExtendedLockRepItemToLockRepItem(filteredLocks),
                editLockType);
        }

        static readonly ILog mLog = LogManager.GetLogger("ItemsUnlocker");
    }

    /// <summary>
    /// Collects the checked-out nodes in a changes tree. Returns null when the tree or the node is
    /// missing, and an empty list when the node exists but nothing under it is checked out.
    /// </summary>
    internal class LockedCandidatesSearcher
    {
        internal static List<TreeChangedNode> GetCheckedOutItems(
            string cmPath,
            TreeChangedNode chgTree)
        {
            if (chgTree == null) return null;

            TreeChangedNode changedNode = TreeWalker.GetNodeForPath(cmPath, chgTree) as TreeChangedNode;

            return GetCheckedOutItems(changedNode);
        }

        internal static List<TreeChangedNode> GetCheckedOutItems(
            TreeChangedNode changed)
        {
            if (changed == null) return null;

            List<TreeChangedNode> cos = new List<TreeChangedNode>();

            WalkChangedTreeSearchingCheckouts(changed, cos);

            return cos;
        }

        /// <summary>
        /// Depth-first, parent before children. A node marked Added is skipped even when it is also
        /// CheckedOut, but its children are still visited.
        /// </summary>
        static void WalkChangedTreeSearchingCheckouts(
            TreeChangedNode changed,
            List<TreeChangedNode> cos)
        {
            if (changed == null) return;

            if (!changed.Added && changed.CheckedOut)
            {
                cos.Add(changed);
            }

            if (!changed.HasChildren)
                return;

            foreach (TreeChangedNode node in changed.Children)
            {
                WalkChangedTreeSearchingCheckouts(node, cos);
            }
        }
    }

    public static class LockExcludeBranches
    {
        /// <summary>
        /// A null branch is never excluded.
        /// </summary>
        public static bool IsExcludedBranch(
            BranchInfo branch,
            LockRule lockRule)
        {
            if (branch == null) return false;
            return IsExcludedBranchName(branch.Name, lockRule);
        }

        /// <summary>
        /// Returns false for an empty name, a null rule or a null exclusion list.
        /// </summary>
        public static bool IsExcludedBranchName(
            string branchName,
            LockRule lockRule)
        {
            if (string.IsNullOrEmpty(branchName) ||
                lockRule == null || lockRule.ExcludedBranches == null)
            {
                return false;
            }

            return Matches(branchName, lockRule.ExcludedBranches);
        }

        /// <summary>
        /// Patterns are tried in order and the first match wins; empty patterns are ignored. "*"
        /// alone matches any name, "*x*" matches names containing x, "*x" names ending in x, "x*"
        /// names starting with x, and anything else must match exactly. Comparisons are
        /// case-sensitive. For example, "/main/task*" matches "/main/task001", and "**" matches
        /// every name because it reduces to Contains("").
        /// </summary>
        public static bool Matches(
            string branchName,
            List<string> excludedBranches)
        {
            foreach (string exclBranch in excludedBranches)
            {
                if (string.IsNullOrEmpty(exclBranch))
                    continue;

                // Handled first so a one-character pattern never reaches Substring(1, Length - 2),
                // whose negative length would throw.
                if (exclBranch[0] == ASTERISK_CHAR &&
                    exclBranch.Length == 1)
                {
                    return true;
                }

                if (exclBranch[0] == ASTERISK_CHAR && exclBranch[exclBranch.Length - 1] == ASTERISK_CHAR)
                {
                    string pattern = exclBranch.Substring(1, exclBranch.Length - 2);
                    if (branchName.Contains(pattern))
                        return true;
                }

                // Also reached by "*x*" patterns that failed the contains test; those fall through
                // to this and the later tests without matching more names.
                if (exclBranch[0] == ASTERISK_CHAR)
                {
                    string pattern = exclBranch.Substring(1);
                    if (branchName.EndsWith(pattern))
                        return true;
                }

                if (exclBranch[exclBranch.Length - 1] == ASTERISK_CHAR)
                {
                    string pattern = exclBranch.Substring(0, exclBranch.Length - 1);
                    if (branchName.StartsWith(pattern))
                        return true;
                }

                if (branchName.Equals(exclBranch))
                    return true;
            }
            return false;
        }

        const char ASTERISK_CHAR = '*';
    }
}
