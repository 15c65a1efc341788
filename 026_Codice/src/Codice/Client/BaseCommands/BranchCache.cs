/*
 * Caches BranchInfo objects in one process-wide dictionary and fills misses from the server's
 * branch handler. The public static methods all go through a lazily created single instance. Every
 * read, write and clear of the dictionary takes a lock on that dictionary. Keys are built from the
 * branch id, the repository name and the server's id from ServerLocator. An entry stays until it
 * is invalidated on its own or the whole cache is cleared.
 */
using System;
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Utils;
namespace Codice.Client.BaseCommands
{
    public class BranchCache
    {
        /// <summary>
        /// revInfo must not be null, since its BranchId is read before any check.
        /// </summary>
        public static BranchInfo GetBranch(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            return GetBranch(repInfo, revInfo.BranchId);
        }
        public static BranchInfo GetBranch(RepositoryInfo repInfo, long branchId)
        {
            return Get().DoGetBranch(repInfo, branchId);
        }
        /// <summary>
        /// Returns null when repInfo is null, the branch id is -1, no branch is found, or an
        /// earlier socket failure stored a null entry.
        /// </summary>
        public static string GetBranchName(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            var branch = Get().DoGetBranch(
                repInfo, revInfo.BranchId);
            if (branch != null)
                return branch.Name;
            return null;
        }
        public static List<BranchInfo> GetBranches(RepositoryInfo repInfo, List<long> brIds)
        {
            // This guard returns before the instance method runs, because that method reads
            // repInfo.Name and builds a dictionary sized by brIds.Count.
            if ((repInfo == null) || (brIds == null) || (brIds.Count == 0))
                return new List<BranchInfo>();
            return Get().DoGetBranches(repInfo, brIds);
        }
        public static void InvalidateBranchEntry(
            RepositoryInfo repInfo, BranchInfo brInfo)
        {
            Get().DoInvalidateBranchEntry(repInfo, brInfo);
        }
        public static void InvalidateAll()
        {
            // Clears under the same lock the lookups use.
            BranchCache cache = Get();
            lock(cache.mBranches)
                cache.mBranches.Clear();
        }
        /// <summary>
        /// Serves cached ids first, then asks the server once for the rest. For example, with brIds
        /// [5, 7, 5] and only 5 cached, the result starts as [b5], the map is left holding {7}, and
        /// only 7 is queried.
        /// </summary>
        List<BranchInfo> DoGetBranches(RepositoryInfo repInfo, List<long> brIds)
        {
            var branchesHashes = new Dictionary<long, string>(brIds.Count);
            foreach (long brId in brIds)
            {
                branchesHashes[brId] = BuildHash(
                    repInfo.Name, repInfo.Server, brId);
            }
            var result = new List<BranchInfo>();
            lock(mBranches)
            {
                foreach (long brId in brIds)
                {
                    string hash;
                    if (!branchesHashes.TryGetValue(brId, out hash))
                        continue;

                    BranchInfo cachedBranch;
                    if (!mBranches.TryGetValue(hash, out cachedBranch))
                        continue;

                    result.Add(cachedBranch);
                    // Removing a found id means a duplicate later in brIds finds no entry
                    // and is skipped.
                    branchesHashes.Remove(brId);
                }
            }

            // When every id was found in the cache, no server call is made.
            if (branchesHashes.Count == 0)
                return result;

            IBranchHandler handler =
                CmConnection.Get().GetBranchHandler(repInfo.Server);

            // The query runs outside the lock, so other lookups are not blocked while it is in
            // progress.
            List<BranchInfo> queriedBranches = handler.GetBranchInfos(
                repInfo.Id,
                new List<long>(branchesHashes.Keys));

            if (queriedBranches.Count == 0)
                return result;

            lock(mBranches)
            {
                foreach (BranchInfo queriedBranch in queriedBranches)
                {
                    //The branch with this id is deleted
                    if (queriedBranch == null)
                        continue;

                    string hash;
                    // Only ids still waiting in the map are added and cached, so returned branches
                    // that were never requested are ignored.
                    if (!branchesHashes.TryGetValue(queriedBranch.Id, out hash))
                        continue;

                    result.Add(queriedBranch);
                    mBranches[hash] = queriedBranch;
                }
            }

            return result;
        }

        /// <summary>
        /// The lock covers the lookup and the server call together, so concurrent misses for one
        /// key query the server only once.
        /// </summary>
        BranchInfo DoGetBranch(RepositoryInfo repInfo, long branchId)
        {
            if (repInfo == null)
                return null;
            if (branchId == -1)
                return null;

            string hash = BuildHash(repInfo.Name, repInfo.Server, branchId);

            lock(mBranches)
            {
                BranchInfo branchInfo;
                if (mBranches.TryGetValue(hash, out branchInfo))
                    return branchInfo;

                try
                {
                    IBranchHandler handler =
                        CmConnection.Get().GetBranchHandler(repInfo.Server);

                    branchInfo = handler.GetBranchInfo(repInfo.Id, branchId);
                    // When the server returns no branch, nothing is stored, so a later call asks
                    // the server again.
                    if (branchInfo != null)
                        mBranches.Add(hash, branchInfo);
                    return branchInfo;
                }
                catch (Exception ex)
                {
                    // Non-socket errors are rethrown. After a socket failure a null entry is
                    // stored, so later lookups for that key return null without contacting the
                    // server until the entry is invalidated.
                    if (!CmSocketError.IsSocketException(ex))
                        throw;
                    mBranches.Add(hash, null);
                    return null;
                }
            }
        }

        void DoInvalidateBranchEntry(
            RepositoryInfo repInfo, BranchInfo brInfo)
        {
            // Runs under the same lock as the lookups.
            string hash = BuildHash(repInfo.Name, repInfo.Server, brInfo.Id);
            lock(mBranches)
                mBranches.Remove(hash);
        }

        string BuildHash(string name, string server, long brId)
        {
            // The key uses the server's id (a Guid) from ServerLocator rather than the server
            // string, so two names of one server share entries: "12@main@<server guid>".
            Guid serverId = ServerLocator.Get().GetServerId(server);

            return string.Format("{0}@{1}@{2}", brId, name, serverId);
        }

        static BranchCache mInstance = null;

        public BranchCache() { }

        /// <summary>
        /// The instance is created on the first call and reused after that.
        /// </summary>
        static BranchCache Get()
        {
            if (mInstance == null)
                mInstance = new BranchCache();

            return mInstance;
        }

        /// <summary>
        /// Values can be null after a socket failure in DoGetBranch.
        /// </summary>
        Dictionary<string, BranchInfo> mBranches = new Dictionary<string, BranchInfo>();
    }
}
