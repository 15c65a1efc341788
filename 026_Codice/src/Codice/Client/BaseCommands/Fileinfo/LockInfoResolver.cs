/*
 * Finds the lock, if any, held on each controlled item while keeping server calls few. Callers
 * first register every revision with AddRevisionToCheck, which groups item ids by repository. The
 * first lookup turns all registered ids into item GUIDs with one call per repository; lock lists
 * are then fetched once per server and matched by GUID. Item handlers, lock rules, lock lists and
 * GUIDs are all cached for the life of the instance, so registration has to finish before lookups
 * begin.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class LockInfoResolver
    {
        /// <summary>
        /// Ids are not deduplicated; repeats are harmless because ResolveItemsToGuids stores them
        /// in a dictionary.
        /// </summary>
        internal void AddRevisionToCheck(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (!IsValidItem(revInfo))
                return;

            List<long> resolvedItems;

            if (!mItemsToResolve.TryGetValue(repSpec, out resolvedItems))
            {
                resolvedItems = new List<long>();
                mItemsToResolve[repSpec] = resolvedItems;
            }

            resolvedItems.Add(revInfo.ItemId);
        }

        /// <summary>
        /// Returns null for an invalid item, for a repository without a lock rule and for an item
        /// with no lock. An item registered after GUID resolution has run is never resolved, so it
        /// is looked up as Guid.Empty.
        /// </summary>
        internal LockInfo GetLockInfo(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (!IsValidItem(revInfo))
                return null;

            Dictionary<Guid, LockInfo> itemLocks = GetLocksForRepSpec(repSpec);

            if (itemLocks == null)
                return null;

            // The batch resolution runs on the first lookup that gets this far, not necessarily
            // the first call, because repositories without a lock rule return earlier.
            if (!AreGuidResolved())
                ResolveItemsToGuids();

            Guid itemGuid = GetGuidFromItemId(repSpec, revInfo.ItemId);

            LockInfo lockInfo;
            if (itemLocks.TryGetValue(itemGuid, out lockInfo))
                return lockInfo;

            return null;
        }

        /// <summary>
        /// Lock rules are cached per repository, including a null rule, so a repository without one
        /// is asked only once. Lock lists are cached per server name instead, so repositories on
        /// the same server share one list.
        /// </summary>
        Dictionary<Guid, LockInfo> GetLocksForRepSpec(RepositorySpec repSpec)
        {
            LockRule lockRule;

            if (!mLockServerCache.TryGetValue(repSpec, out lockRule))
            {
                IItemHandler itemHandler = GetItemHandler(repSpec.Server);

                lockRule = itemHandler.GetLockRule(repSpec.Name);
                mLockServerCache.Add(repSpec, lockRule);
            }

            if (lockRule == null)
                return null;

            string serverName = repSpec.Server;

            Dictionary<Guid, LockInfo> result;
            if (mLockItemsCache.TryGetValue(serverName, out result))
                return result;

            ILockHandler lockHandler = CmConnection.Get().GetLockHandler(serverName);

            IList<LockInfo> lockList = lockHandler.ListAllLocks(ListLockOptions.All);

            result = new Dictionary<Guid, LockInfo>();

            // Cached before it is filled, so an empty result is also cached and not fetched again.
            mLockItemsCache.Add(serverName, result);

            if (lockList == null || lockList.Count == 0)
                return result;

            // If two locks share an item GUID, the later one in the list wins.
            foreach (LockInfo lockInfo in lockList)
                result[lockInfo.ItemGuid] = lockInfo;

            return result;
        }

        bool AreGuidResolved()
        {
            return bGuidsAlreadyResolved;
        }

        void ResolveItemsToGuids()
        {
            foreach (RepositorySpec repSpec in
                mItemsToResolve.Keys)
            {
                List<long> itemsToResolve = mItemsToResolve[repSpec];

                IItemHandler itemHandler = GetItemHandler(repSpec.Server);

                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

                // The returned array is read by position: resolvedGuids[i] is taken as the GUID
                // for itemsToResolve[i].
                Guid[] resolvedGuids = itemHandler.GetObjectGuids(
                    repInfo.Id,
                    new Codice.CM.Common.Serialization.LongArray(itemsToResolve.ToArray()));

                Dictionary<long, Guid> itemGuids = new Dictionary<long, Guid>();
                mItemGuidCache[repSpec] = itemGuids;

                for (int i = 0; i < itemsToResolve.Count; i++)
                    itemGuids[itemsToResolve[i]] = resolvedGuids[i];
            }

            // Set only after every repository is processed; if a call throws, the flag stays false
            // and the next lookup retries all repositories.
            bGuidsAlreadyResolved = true;
        }

        Guid GetGuidFromItemId(RepositorySpec repSpec, long itemId)
        {
            Dictionary<long, Guid> itemGuids;

            if (!mItemGuidCache.TryGetValue(repSpec, out itemGuids))
                return Guid.Empty;

            Guid itemGuid;

            if (itemGuids.TryGetValue(itemId, out itemGuid))
                return itemGuid;

            return Guid.Empty;
        }

        IItemHandler GetItemHandler(string server)
        {
            IItemHandler result;

            if (!mItemHandlerCache.TryGetValue(server, out result))
            {
                result = CmConnection.Get().GetItemHandler(server);
                mItemHandlerCache.Add(server, result);
            }

            return result;
        }

        /// <summary>
        /// Null revisions and negative item ids are skipped by both registration and lookup.
        /// </summary>
        bool IsValidItem(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return false;

            if (revInfo.ItemId < 0)
                return false;

            return true;
        }

        bool bGuidsAlreadyResolved = false;
        Dictionary<string, IItemHandler> mItemHandlerCache = new Dictionary<string, IItemHandler>();
        Dictionary<RepositorySpec, LockRule> mLockServerCache = new Dictionary<RepositorySpec, LockRule>();

        Dictionary<string, Dictionary<Guid, LockInfo>> mLockItemsCache =
            new Dictionary<string, Dictionary<Guid, LockInfo>>();

        Dictionary<RepositorySpec, List<long>> mItemsToResolve =
            new Dictionary<RepositorySpec, List<long>>();

        Dictionary<RepositorySpec, Dictionary<long, Guid>> mItemGuidCache =
            new Dictionary<RepositorySpec, Dictionary<long, Guid>>();
    }
}
