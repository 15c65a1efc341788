/*
 * Caches BranchInfo objects per repository, keyed both by branch id and by GUID, and fetches
 * misses from the repository's server through CmConnection. The outer mCache dictionary maps each
 * RepositorySpec to its own RepositoryBranchesCache, which has its own lock. Lookups store
 * whatever the server returns, including null, so a missing branch is not fetched again.
 * BuildBranchResolver gathers the source-branch ids of merges in a list of diffs, and
 * BuildPreCachedBranchResolver loads them in one batch call per repository before any lookup. The
 * permission-protected lookup also remembers ids that raised a CmSecurityException and answers
 * null for them afterwards.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class BranchResolver : IBranchResolver, IBranchResolverWithPersmissionProtection
    {
        /// <summary>
        /// Makes one GetBranchInfos server call per repository that has at least one id;
        /// repositories whose id set is empty are skipped without contacting the server.
        /// </summary>
        public static BranchResolver BuildPreCachedBranchResolver(
            Dictionary<RepositorySpec, HashSet<long>> branchIdsByRepository)
        {
            BranchResolver result = new BranchResolver();

            foreach (RepositorySpec repSpec in branchIdsByRepository.Keys)
            {
                List<long> branchIds = new List<long>(branchIdsByRepository[repSpec]);
                if (branchIds.Count == 0)
                    continue; // nothing to resolve...

                List<BranchInfo> branchInfos = ResolveBranches(repSpec, branchIds);

                result.GetRepositoryCache(repSpec).AddBranches(branchInfos);
            }

            return result;
        }

        public BranchInfo GetBranchInfo(RepositorySpec repSpec, long brId)
        {
            // An id of -1 or a null spec returns null without touching the cache or the server.
            if (repSpec == null || brId == -1)
                return null;

            RepositoryBranchesCache repositoryCache = GetRepositoryCache(repSpec);

            return GetBranchInfo(repSpec, brId, repositoryCache);
        }

        public BranchInfo GetBranchInfoWithPermissionProtection(
            RepositorySpec repSpec, long brId)
        {
            if (repSpec == null || brId == -1)
                return null;

            RepositoryBranchesCache repositoryCache = GetRepositoryCache(repSpec);

            // Ids that were denied earlier are answered from the cache without another server
            // call, until Clear drops them.
            if (repositoryCache.ContainsBranchWithoutPermissions(brId))
                return null;

            try
            {
                return GetBranchInfo(repSpec, brId, repositoryCache);
            }
            catch (CmSecurityException)
            {
                repositoryCache.AddBranchWithoutPermissions(brId);
                return null;
            }
        }

        public BranchInfo GetBranchInfo(RepositorySpec repSpec, System.Guid brGuid)
        {
            if (repSpec == null || brGuid == System.Guid.Empty)
                return null;

            RepositoryBranchesCache repositoryCache = GetRepositoryCache(repSpec);

            BranchInfo result;

            // On a miss the result is stored even when it is null; the GUID map then holds null
            // for that GUID, so later lookups return null from the cache.
            if (!repositoryCache.TryGetBranchFromGuid(brGuid, out result))
                result = repositoryCache.AddBranchByGuid(brGuid, ResolveBranch(repSpec, brGuid));

            return result;
        }

        public void SetBranchInfo(RepositorySpec repSpec, BranchInfo brInfo)
        {
            if (repSpec == null || brInfo == null)
                return;

            // Stores under both the id and the GUID; this overwrites any entry already cached for
            // that id.
            GetRepositoryCache(repSpec).AddBranchById(brInfo.Id, brInfo);
        }

        /// <summary>
        /// Drops every repository cache, including the remembered permission denials, so every
        /// later lookup goes back to the server.
        /// </summary>
        public void Clear()
        {
            lock (mCache)
            {
                mCache.Clear();
            }
        }

        /// <summary>
        /// Creates and registers an empty per-repository cache on first use, under the mCache lock,
        /// so two threads asking for the same spec get the same instance.
        /// </summary>
        RepositoryBranchesCache GetRepositoryCache(RepositorySpec repSpec)
        {
            RepositoryBranchesCache repCache;
            lock (mCache)
            {
                if (!mCache.TryGetValue(repSpec, out repCache))
                {
                    repCache = new RepositoryBranchesCache();
                    mCache[repSpec] = repCache;
                }

                return repCache;
            }
        }

        static BranchInfo GetBranchInfo(
            RepositorySpec repSpec, long brId, RepositoryBranchesCache cache)
        {
            BranchInfo result;

            // The server call runs outside the cache locks; only the final store takes mSyncLock.
            // A null result is cached under the id, and TryGetBranchFromId then returns true with
            // null.
            if (!cache.TryGetBranchFromId(brId, out result))
                result = cache.AddBranchById(brId, ResolveBranch(repSpec, brId));

            return result;
        }

        static BranchInfo ResolveBranch(RepositorySpec repSpec, System.Guid brGuid)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            return CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfo(repInfo.Id, brGuid);
        }

        static BranchInfo ResolveBranch(RepositorySpec repSpec, long brId)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            return CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfo(repInfo.Id, brId);
        }

        static List<BranchInfo> ResolveBranches(RepositorySpec repSpec, List<long> branchIds)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            return CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfos(repInfo.Id, branchIds);
        }

        readonly Dictionary<RepositorySpec, RepositoryBranchesCache> mCache =
            new Dictionary<RepositorySpec, RepositoryBranchesCache>();

        /// <summary>
        /// Keeps the two maps in step: a non-null branch added by id is also stored by its GUID,
        /// and one added by GUID is also stored by its id. Null results are stored only under the
        /// key that was asked for.
        /// </summary>
        class RepositoryBranchesCache
        {
            internal BranchInfo AddBranchById(long brId, BranchInfo brInfo)
            {
                lock (mSyncLock)
                {
                    mIdCache[brId] = brInfo;

                    if (brInfo != null)
                        mGuidCache[brInfo.GUID] = brInfo;

                    return brInfo;
                }
            }

            internal BranchInfo AddBranchByGuid(System.Guid brGuid, BranchInfo brInfo)
            {
                lock (mSyncLock)
                {
                    mGuidCache[brGuid] = brInfo;

                    if (brInfo != null)
                        mIdCache[brInfo.Id] = brInfo;

                    return brInfo;
                }
            }

            internal void AddBranches(List<BranchInfo> branchInfos)
            {
                lock (mSyncLock)
                {
                    foreach (BranchInfo branch in branchInfos)
                    {
                        mIdCache[branch.Id] = branch;
                        mGuidCache[branch.GUID] = branch;
                    }
                }
            }

            internal void AddBranchWithoutPermissions(long brId)
            {
                lock (mSyncLock)
                {
                    // Only the key matters; the value is a placeholder.
                    mBranchesWithoutPermissionsCache[brId] = null;
                }
            }

            internal bool ContainsBranchWithoutPermissions(long brId)
            {
                lock (mSyncLock)
                {
                    return mBranchesWithoutPermissionsCache.ContainsKey(brId);
                }
            }

            internal bool TryGetBranchFromId(long brId, out BranchInfo brInfo)
            {
                lock (mSyncLock)
                {
                    return mIdCache.TryGetValue(brId, out brInfo);
                }
            }

            internal bool TryGetBranchFromGuid(System.Guid brGuid, out BranchInfo brInfo)
            {
                lock (mSyncLock)
                {
                    return mGuidCache.TryGetValue(brGuid, out brInfo);
                }
            }

            readonly Dictionary<long, BranchInfo> mIdCache =
                new Dictionary<long, BranchInfo>();

            readonly Dictionary<System.Guid, BranchInfo> mGuidCache =
                new Dictionary<System.Guid, BranchInfo>();

            readonly Dictionary<long, object> mBranchesWithoutPermissionsCache =
                new Dictionary<long, object>();

            readonly object mSyncLock = new object();
        }
    }

    /// <summary>
    /// Builds a BranchResolver that is preloaded with the source branches of the merges found in a
    /// list of diffs.
    /// </summary>
    public static class BuildBranchResolver
    {
        public static BranchResolver ForDiffs(List<Commands.ClientDiff> diffs)
        {
            Dictionary<RepositorySpec, HashSet<long>> branchIdsByRepository =
                GetBranchIdsByRepository(diffs);

            if (branchIdsByRepository.Count == 0)
                return new BranchResolver(); // nothing to pre-cache...

            return BranchResolver.BuildPreCachedBranchResolver(branchIdsByRepository);
        }

        /// <summary>
        /// Groups, per repository of each diff's mount, the branch ids of merge sources that are
        /// ChangesetInfo objects. Diffs without merges are skipped. A repository can get an empty
        /// set when none of its merge sources is a changeset. For example, merges from changesets
        /// on branches 5, 5 and 7 give {5, 7}.
        /// </summary>
        static Dictionary<RepositorySpec, HashSet<long>> GetBranchIdsByRepository(
            List<Commands.ClientDiff> diffs)
        {
            Dictionary<RepositorySpec, HashSet<long>> result =
                new Dictionary<RepositorySpec, HashSet<long>>();

            foreach (Commands.ClientDiff clientDiff in diffs)
            {
                if (clientDiff.ItemMerge == null)
                    continue;

                if (clientDiff.ItemMerge.Merges.Count == 0)
                    continue;

                RepositorySpec repSpec = clientDiff.Mount.RepSpec;
                HashSet<long> branchIds;

                if (!result.TryGetValue(repSpec, out branchIds))
                {
                    branchIds = new HashSet<long>();
                    result[repSpec] = branchIds;
                }

                foreach (RevisionMerge merge in clientDiff.ItemMerge.Merges)
                {
                    ChangesetInfo srcCset = merge.Link.SourceObject as ChangesetInfo;
                    if (srcCset == null)
                        continue;

                    if (branchIds.Contains(srcCset.BranchId))
                        continue;

                    branchIds.Add(srcCset.BranchId);
                }
            }

            return result;
        }
    }
}
