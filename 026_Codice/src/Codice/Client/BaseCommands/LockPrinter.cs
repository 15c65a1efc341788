/*
 * Formats lock lists for console output. Legacy locks are printed in machine-readable form only,
 * as GUID, owner name, workspace and path. Smart locks are handled in two passes. The first pass
 * collects the destination and holder branch ids of each repository. Repository and branch names
 * are then resolved in bulk through the nested resolver classes. The second pass emits one field
 * array per lock through a delegate that picks human- or machine-readable output. A name that
 * cannot be resolved prints as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common.Locks;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    internal static class LockPrinter
    {
        internal static void PrintMachineReadableLegacyLocks(
            List<LockInfo> locks, ICmdNotifier notifier)
        {
            LockOwnerNameResolver lockOwnerNameResolver = new LockOwnerNameResolver();

            foreach (LockInfo lockInfo in locks)
            {
                // Field order: item GUID, owner name, workspace name, server path.
                object[] fields = new object[]
                {
                    lockInfo.ItemGuid.ToString(),
                    lockOwnerNameResolver.GetSeidName(lockInfo.SEIDData),
                    LockWkInfo.GetWkCleanName(lockInfo),
                    lockInfo.CmPath
                };

                NotifyMachineReadable(notifier, fields);
            }
        }

        internal static void PrintHumanReadableSmartLocks(
            IList<LockInfo> locks, string dateFormat, ICmdNotifier notifier,
            IRepositoryHandler repoHandler, IBranchHandler branchHandler)
        {
            DoPrintSmartLocks(
                locks, delegate(object[] fields)
                {
                    // Index 2 (the item GUID) is not in the format, so a line shows repository,
                    // item id, date, destination branch and revision, holder branch and revision,
                    // status, owner, workspace and path; negative widths pad to the right, so
                    // columns are left-aligned.
                    NotifyHumanReadable("{0,-10} {1,-8} {3, -20} {4,-12} {5,-8} {6,-12} {7,-8} {8,-8} {9,-10} {10,-10} {11}",
                        notifier, fields);
                },
                dateFormat, repoHandler, branchHandler);
        }

        internal static void PrintMachineReadableSmartLocks(
            IList<LockInfo> locks, string dateFormat, ICmdNotifier notifier,
            IRepositoryHandler repoHandler, IBranchHandler branchHandler)
        {
            DoPrintSmartLocks(
                locks,
                delegate(object[] fields)
                {
                    NotifyMachineReadable(notifier, fields);
                },
                dateFormat, repoHandler, branchHandler);
        }

        static void DoPrintSmartLocks(
            IList<LockInfo> locks, Action<object[]> notify, string dateFormat,
            IRepositoryHandler repoHandler, IBranchHandler branchHandler)
        {
            LockOwnerNameResolver lockOwnerNameResolver = new LockOwnerNameResolver();

            // Holds the branch ids of each repository; the HashSet keeps each id once, so each
            // branch name is fetched once.
            Dictionary<RepId, HashSet<long>> branchesByRepId = new Dictionary<RepId, HashSet<long>>();

            foreach (LockInfo lockInfo in locks)
            {
                // Locks with an invalid repository add no lookups, and their repository and branch
                // columns later print empty.
                if (lockInfo.RepId.Equals(RepId.Invalid))
                    continue;

                HashSet<long> branches;

                if (!branchesByRepId.TryGetValue(lockInfo.RepId, out branches))
                {
                    branches = new HashSet<long>();
                    branchesByRepId.Add(lockInfo.RepId, branches);
                }

                // Both the destination and the holder branch are collected, because both columns
                // are printed.
                branches.Add(lockInfo.DestinationBranchId);
                branches.Add(lockInfo.HolderBranchId);
            }

            // Both resolvers are built once, before printing, so no per-lock server lookup is
            // needed.
            ResolveRepositoryName resolveRepositoryName =
                ResolveRepositoryName.Build(branchesByRepId.Keys, repoHandler);

            ResolveBranchName resolveBranchName =
                ResolveBranchName.Build(branchesByRepId, branchHandler);

            foreach (LockInfo lockInfo in locks)
            {
                // Any status other than Locked (owned) is printed as retained.
                BaseCommandsLocalization.Name lockStatus = lockInfo.Status == LockInfo.LockStatus.Locked ?
                    BaseCommandsLocalization.Name.LockStatusOwned :
                    BaseCommandsLocalization.Name.LockStatusRetained;

                // The array indices match the human-readable format string: 0 repository, 1 item
                // id, 2 GUID, 3 date and so on up to 11 path.
                object[] fields = new object[]
                {
                    resolveRepositoryName.Resolve(lockInfo.RepId),
                    lockInfo.ItemId,
                    lockInfo.ItemGuid,
                    GetDateTimeString(lockInfo.UtcTicks, dateFormat),
                    resolveBranchName.Resolve(lockInfo.RepId, lockInfo.DestinationBranchId),
                    lockInfo.DestinationRevisionId,
                    resolveBranchName.Resolve(lockInfo.RepId, lockInfo.HolderBranchId),
                    lockInfo.HolderRevisionId,
                    BaseCommandsLocalization.GetString(lockStatus),
                    lockOwnerNameResolver.GetSeidName(lockInfo.SEIDData),
                    LockWkInfo.GetWkCleanName(lockInfo),
                    lockInfo.CmPath
                };

                notify(fields);
            }
        }

        static string GetDateTimeString(long utcTicks, string dateFormat)
        {
            // Zero or negative ticks print an empty date.
            if (utcTicks <= 0)
                return string.Empty;

            // Ticks are read as UTC and shown in local time.
            DateTime creationDate = new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime();

            if (!string.IsNullOrEmpty(dateFormat))
                return string.Format(string.Format("{{0:{0}}}", dateFormat), creationDate);

            // Without a format, the date uses the current culture's default text.
            return creationDate.ToString();
        }

        static void NotifyHumanReadable(
            string formatStr, ICmdNotifier notifier, object[] fields)
        {
            notifier.NotifyMessage(string.Format(formatStr, fields));
        }

        static void NotifyMachineReadable(ICmdNotifier notifier, object[] fields)
        {
            // The fields go out raw with an empty format string, so the notifier decides how they
            // are joined.
            notifier.NotifyRawMessage(string.Empty, fields);
        }

        internal class ResolveRepositoryName
        {
            /// <summary>
            /// Picks a lookup strategy by count: no ids gives an empty cache, one id makes one
            /// GetRepositoryInfo call, and more ids list every repository on the server.
            /// </summary>
            internal static ResolveRepositoryName Build(
                IEnumerable<RepId> repIds, IRepositoryHandler repositoryHandler)
            {
                Dictionary<RepId, string> cache = new Dictionary<RepId, string>();

                // The caller passes dictionary keys, so this counts distinct repositories.
                int uniqueRepIdCount = repIds.Count();
                if (uniqueRepIdCount == 0)
                    return new ResolveRepositoryName(cache);

                RepositoryInfo repInfo;

                if (uniqueRepIdCount == 1)
                {
                    repInfo = repositoryHandler.GetRepositoryInfo(repIds.First());
                    // If the repository is not found, the cache stays empty and Resolve returns an
                    // empty string; the entry is keyed by the returned Id.
                    if (repInfo != null)
                        cache.Add(repInfo.Id, repInfo.Name);

                    return new ResolveRepositoryName(cache);
                }

                // With several repositories, every repository on the server is cached, including
                // ones no lock refers to.
                foreach (RepositoryInfo repInfoInServer in repositoryHandler.GetRepositoryList())
                    cache.Add(repInfoInServer.Id, repInfoInServer.Name);

                return new ResolveRepositoryName(cache);
            }

            readonly Dictionary<RepId, string> mCache;

            ResolveRepositoryName(Dictionary<RepId, string> cache)
            {
                mCache = cache;
            }

            internal string Resolve(RepId repId)
            {
                if (repId.Equals(RepId.Invalid))
                    return string.Empty;

                string name;
                return mCache.TryGetValue(repId, out name) ? name : string.Empty;
            }
        }

        internal class ResolveBranchName
        {
            internal static ResolveBranchName Build(
                Dictionary<RepId, HashSet<long>> branchesByRepId,
                IBranchHandler branchHandler)
            {
                Dictionary<Key, string> cache = new Dictionary<Key, string>();

                foreach (KeyValuePair<RepId, HashSet<long>> pair in branchesByRepId)
                {
                    // One GetBranchInfos call per repository, carrying all the branch ids
                    // collected for it.
                    List<BranchInfo> branches = branchHandler.GetBranchInfos(pair.Key, new List<long>(pair.Value));

                    foreach (BranchInfo branchInfo in branches)
                    {
                        // The key pairs repository and branch id, so equal branch ids in different
                        // repositories stay distinct.
                        cache.Add(new Key(pair.Key, branchInfo.Id), branchInfo.Name);
                    }
                }

                return new ResolveBranchName(cache);
            }

            readonly Dictionary<Key, string> mCache = new Dictionary<Key, string>(
                new Comparer());

            ResolveBranchName(Dictionary<Key, string> cache)
            {
                mCache = cache;
            }

            internal string Resolve(RepId repId, long brId)
            {
                string name;
                // A branch missing from the cache prints as an empty string.
                return mCache.TryGetValue(new Key(repId, brId), out name) ? name : string.Empty;
            }

            internal struct Key
            {
                internal readonly RepId RepId;
                internal readonly long BranchId;

                internal Key(RepId repId, long branchId)
                {
                    RepId = repId;
                    BranchId = branchId;
                }
            }

            internal class Comparer : IEqualityComparer<Key>
            {
                /// <summary>
                /// Two keys are equal when both the repository and the branch id match.
                /// </summary>
                public bool Equals(Key x, Key y)
                {
                    return x.RepId.Equals(y.RepId) && x.BranchId == y.BranchId;
                }

                public int GetHashCode(Key obj)
                {
                    // The hash uses only the branch id, so keys with the same branch id in
                    // different repositories share a hash.
                    return obj.BranchId.GetHashCode();
                }
            }
        }
    }
}
