/*
 * Resolves changeset ids to ChangesetInfo through a per-repository cache, asking Plastic.API only
 * for ids it does not already hold. GetChangesetInfo fetches one id on a miss and stores it;
 * ResolveChangesetsIfNeeded prefetches a batch in a single call, so later lookups hit the cache.
 * The outer dictionary is guarded by its own lock and each repository cache by a lock on its inner
 * dictionary, so callers on different threads can share one instance. Clear drops every
 * repository's entries.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui
{
    public class ResolveChangeset : IResolveChangeset
    {
        ChangesetInfo IResolveChangeset.GetChangesetInfo(
            RepositorySpec repSpec,
            long csetId)
        {
            // The -1 sentinel returns null without touching the cache or the API.
            if (csetId == NO_CSET_ID)
                return null;

            RepositoryChangesetsCache cache = GetRepositoryCache(repSpec);

            ChangesetInfo csetInfo;
            // Whatever the API returns is stored, so a later call for the same id reuses it
            // without a second request.
            if (!cache.TryGetChangeset(csetId, out csetInfo))
            {
                csetInfo = Plastic.API.GetChangesetInfoFromId(repSpec, csetId);
                cache.AddChangeset(csetId, csetInfo);
            }

            return csetInfo;
        }

        void IResolveChangeset.ResolveChangesetsIfNeeded(
            RepositorySpec repSpec,
            List<long> csetIds
            )
        {
            RepositoryChangesetsCache cache = GetRepositoryCache(repSpec);

            List<long> csetIdsToResolve = new List<long>(csetIds.Count);

            foreach (long csetId in csetIds)
            {
                if (cache.ContainsChangeset(csetId))
                    continue;

                csetIdsToResolve.Add(csetId);
            }

            // The returned infos are keyed by their own ChangesetId, so the entries added depend
            // on what the API returns rather than on the requested list.
            List<ChangesetInfo> triggersCsetInfos = Plastic.API.GetChangesetInfos(
                repSpec, csetIdsToResolve);

            foreach (ChangesetInfo csetInfo in triggersCsetInfos)
            {
                cache.AddChangeset(csetInfo.ChangesetId, csetInfo);
            }
        }

        void IResolveChangeset.Clear()
        {
            lock (mCache)
            {
                mCache.Clear();
            }
        }

        /// <summary>
        /// Creates and registers an empty cache the first time a repository is seen. The lookup and
        /// the insert happen under one lock, so two threads cannot install different caches for the
        /// same repository.
        /// </summary>
        RepositoryChangesetsCache GetRepositoryCache(RepositorySpec repSpec)
        {
            RepositoryChangesetsCache result;

            lock (mCache)
            {
                if (!mCache.TryGetValue(repSpec, out result))
                {
                    result = new RepositoryChangesetsCache();
                    mCache[repSpec] = result;
                }
                return result;
            }
        }

        class RepositoryChangesetsCache
        {
            internal void AddChangeset(long csetId, ChangesetInfo csetInfo)
            {
                lock (mChangesetIdsCache)
                {
                    mChangesetIdsCache[csetId] = csetInfo;
                }
            }

            internal bool TryGetChangeset(long csetId, out ChangesetInfo csetInfo)
            {
                lock (mChangesetIdsCache)
                {
                    return mChangesetIdsCache.TryGetValue(csetId, out csetInfo);
                }
            }

            internal bool ContainsChangeset(long csetId)
            {
                lock (mChangesetIdsCache)
                {
                    return mChangesetIdsCache.ContainsKey(csetId);
                }
            }

            readonly Dictionary<long, ChangesetInfo> mChangesetIdsCache =
                new Dictionary<long, ChangesetInfo>();
        }

        readonly Dictionary<RepositorySpec, RepositoryChangesetsCache> mCache =
            new Dictionary<RepositorySpec, RepositoryChangesetsCache>();

        const long NO_CSET_ID = -1;
    }
}
