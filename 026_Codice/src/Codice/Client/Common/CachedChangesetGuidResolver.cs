/*
 * Memoizes changeset-id lookups from another IChangesetGuidResolver, keyed first by repository and
 * then by changeset GUID. GetChangesetId checks the cache under mSyncRoot, calls the wrapped
 * resolver on a miss, then stores the answer under the lock again; nothing here removes entries,
 * so the cache grows with each distinct repository and GUID.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class CachedChangesetGuidResolver : IChangesetGuidResolver
    {
        internal CachedChangesetGuidResolver(IChangesetGuidResolver resolver)
        {
            mResolver = resolver;
            mRepCsetCache = new Dictionary<RepositoryInfo, Dictionary<Guid, long>>();
        }

        public long GetChangesetId(RepositoryInfo repInfo, Guid csetGuid)
        {
            long csetId;

            if (TryGetChangesetId(repInfo, csetGuid, out csetId))
                return csetId;

            // The wrapped resolver runs outside the lock, so two threads missing the same GUID may
            // both call it; the later store wins.
            csetId = mResolver.GetChangesetId(repInfo, csetGuid);

            SetChangesetId(repInfo, csetGuid, csetId);
            return csetId;
        }

        bool TryGetChangesetId(
            RepositoryInfo repInfo,
            Guid csetGuid,
            out long csetId)
        {
            Dictionary<Guid, long> repCsetList;

            lock (mSyncRoot)
            {
                csetId = -1;

                if (!mRepCsetCache.TryGetValue(repInfo, out repCsetList))
                {
                    return false;
                }

                return repCsetList.TryGetValue(csetGuid, out csetId);
            }
        }

        void SetChangesetId(
            RepositoryInfo repInfo,
            Guid csetGuid,
            long csetId)
        {
            Dictionary<Guid, long> repCsetList;

            lock (mSyncRoot)
            {
                if (!mRepCsetCache.TryGetValue(repInfo, out repCsetList))
                {
                    repCsetList = new Dictionary<Guid, long>();
                    mRepCsetCache.Add(repInfo, repCsetList);
                }

                // Indexer assignment, unlike Add, overwrites an existing entry, so storing the
                // same GUID twice does not throw.
                repCsetList[csetGuid] = csetId;
            }
        }

        readonly IChangesetGuidResolver mResolver;
        Dictionary<RepositoryInfo, Dictionary<Guid, long>> mRepCsetCache;
        readonly object mSyncRoot = new object();
    }
}
