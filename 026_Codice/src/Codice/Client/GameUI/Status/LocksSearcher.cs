/*
 * Finds server locks for the lock candidate nodes collected during a status walk, grouped by
 * mount. For each mount, the server's lock rule narrows the candidates to lockable paths, and
 * those nodes are recorded in the caller's set. Their item ids are then resolved to object guids,
 * and each guid is matched against the server's locks. A dictionary of locks per server is created
 * once and passed to every mount's lookup. The result maps each locked candidate node to its lock.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands;
using Codice.Client.Common.Locks;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Guids;

namespace Codice.Client.GameUI.Status
{
    internal static class LocksSearcher
    {
        internal static Dictionary<ConfigurationTreeNode, LockInfo> GetLocksInfo(
            WorkspaceInfo wkInfo,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> locksCandidates,
            StatusHeadCache headCache,
            HashSet<ConfigurationTreeNode> allLockableItems)
        {
            // Keys are compared with ConfigurationTreeNodeMountItemEqualityComparer instead of
            // default object equality.
            Dictionary<ConfigurationTreeNode, LockInfo> locks
                = new Dictionary<ConfigurationTreeNode, LockInfo>(
                    new ConfigurationTreeNodeMountItemEqualityComparer());

            // Server names are keys here and are compared ignoring case. This single dictionary is
            // shared by the lookups for every mount.
            Dictionary<string, Dictionary<Guid, LockInfo>> locksByItemByServer =
                new Dictionary<string, Dictionary<Guid, LockInfo>>(
                    StringComparer.InvariantCultureIgnoreCase);

            foreach (KeyValuePair<MountPoint, IList<ConfigurationTreeNode>> kv in locksCandidates)
                 FillMountLocks(
                     wkInfo,
                     kv.Key, kv.Value, locksByItemByServer,
                     headCache, locks, allLockableItems);

            return locks;
        }

        static void FillMountLocks(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            IList<ConfigurationTreeNode> candidates,
            Dictionary<string, Dictionary<Guid, LockInfo>> locksByItemByServer,
            StatusHeadCache headCache,
            Dictionary<ConfigurationTreeNode, LockInfo> locks,
            HashSet<ConfigurationTreeNode> allLockableItems)
        {
            // Each early return here happens before nodes are added to allLockableItems.
            // Candidates of a mount with no lock rule therefore never count as lockable and can
            // never be flagged CannotMerge.
            if (candidates.Count == 0)
                return;

            LockRule rule = ServerLocks.GetLockRule(mount.RepSpec);
            if (rule == null)
                return;

            candidates = GetLockableCandidates(candidates, rule, headCache);
            if (candidates.Count == 0)
                return;

            // Lockable nodes are recorded before the server lock lookup. They therefore stay
            // lockable even when the server reports no locks.
            foreach (ConfigurationTreeNode node in candidates)
                allLockableItems.Add(node);

            Dictionary<Guid, LockInfo> locksByItemGuid =
                ServerLocks.GetLocksForServerByItemGuid(mount.RepSpec.Server, locksByItemByServer);

            if (locksByItemGuid == null || locksByItemGuid.Count == 0)
                return;

            IList<Guid> candidatesGuids = GetCandidatesGuids(
                wkInfo, mount, candidates);

            // Pairs guids and candidates by index. This relies on GetCandidatesGuids returning one
            // guid per candidate, in candidate order.
            for (int i = 0; i < candidates.Count; i++)
            {
                LockInfo lockInfo;

                if (!locksByItemGuid.TryGetValue(candidatesGuids[i], out lockInfo))
                    continue;

                // The indexer overwrites any earlier lock for an equal key instead of throwing.
                locks[candidates[i]] = lockInfo;
            }
        }

        static IList<ConfigurationTreeNode> GetLockableCandidates(
            IList<ConfigurationTreeNode> candidates,
            LockRule lockRule,
            StatusHeadCache headCache)
        {
            IList<ConfigurationTreeNode> lockableCandidates = new List<ConfigurationTreeNode>();

            LockedFilesFilter filter = new LockedFilesFilter(lockRule.Rules);

            foreach (ConfigurationTreeNode candidate in candidates)
            {
                string path = headCache.GetMountRelativeCmPath(candidate);

                // A node for which the head cache gives no mount-relative path is kept as lockable
                // rather than filtered out.
                if (path == null)
                {
                    lockableCandidates.Add(candidate);
                    continue;
                }

                // Only nodes whose path matches the lock rule's patterns are kept.
                if (!filter.IsLockable(path))
                    continue;

                lockableCandidates.Add(candidate);
            }

            return lockableCandidates;
        }

        static IList<Guid> GetCandidatesGuids(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            IList<ConfigurationTreeNode> candidates)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);
            // Item ids are added in candidate order. FillMountLocks depends on that order to match
            // each guid back to its node.
            IList<long> itemsIds = new List<long>(candidates.Count);

            foreach (ConfigurationTreeNode node in candidates)
                itemsIds.Add(node.RevInfo.ItemId);

            return GuidResolver.Get().GetObjectGuids(repInfo, wkInfo, itemsIds);
        }
    }
}
