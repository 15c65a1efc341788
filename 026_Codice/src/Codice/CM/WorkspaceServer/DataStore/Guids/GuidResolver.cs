/*
 * Maps numeric object ids of a repository to their Guids through a process-wide singleton. Each
 * repository gets its own RepositoryGuidsCache, kept in a dictionary and persisted under the
 * workspace's "cachedguids" folder. Lookups check that cache first and then ask the repository's
 * server, through CmConnection, only for ids that are still missing. Any Guids the server returns
 * are cached afterwards, and empty Guids are never kept.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.CM.WorkspaceServer.DataStore.Guids
{
    public sealed class GuidResolver
    {
        public static GuidResolver Get()
        {
            return mInstance;
        }

        GuidResolver()
        {
        }

        public Guid GetObjectGuid(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            long objId)
        {
            // The cache is keyed by repository only. The data folder comes from whichever
            // workspace first asked for that repository, and later workspaces share that same
            // cache.
            RepositoryGuidsCache repCache = GetRepositoryCache(repInfo, wkInfo);

            Guid objGuid;
            if (repCache.TryGetGuid(objId, out objGuid))
                return objGuid;

            objGuid = GetGuidsFromServer(repInfo, new long[] { objId })[0];
            // Guid.Empty from the server is returned to the caller but not cached, so the next
            // call asks the server again.
            if (objGuid == Guid.Empty)
                return objGuid;

            repCache.CacheGuid(objId, objGuid);

            return objGuid;
        }

        public Guid[] GetObjectGuids(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            IList<long> objIds)
        {
            // A null list returns null; an empty list returns an empty array without touching the
            // cache or the server.
            if (objIds == null)
                return null;

            Guid[] objGuids = new Guid[objIds.Count];
            if (objIds.Count == 0)
                return objGuids;

            RepositoryGuidsCache repCache = GetRepositoryCache(repInfo, wkInfo);

            List<long> notCachedObjs = new List<long>();

            repCache.FillCachedGuids(objIds, objGuids, notCachedObjs);

            if (notCachedObjs.Count == 0)
                return objGuids;

            // All missing ids go to the server in a single request, and the results are taken in
            // the same order as the ids sent.
            Guid[] notCachedGuids = GetGuidsFromServer(repInfo, notCachedObjs.ToArray());
            repCache.CacheGuids(notCachedObjs, notCachedGuids);

            // When nothing was cached, the server array already lines up with objIds, so the merge
            // is skipped.
            if (notCachedObjs.Count == objIds.Count)
                return notCachedGuids;

            AddNotCachedGuids(notCachedGuids, objGuids);

            return objGuids;
        }

        public string GetDataFolder(WorkspaceInfo wkInfo)
        {
            string wkConfigPath = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            string folder = Path.Combine(wkConfigPath, CACHE_FOLDER);

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        RepositoryGuidsCache GetRepositoryCache(RepositoryInfo repInfo, WorkspaceInfo wkInfo)
        {
            // The lock keeps concurrent callers from creating two caches for the same repository.
            lock (mSyncLock)
            {
                RepositoryGuidsCache repositoryCache;
                if (!mRepCaches.TryGetValue(repInfo, out repositoryCache))
                {
                    repositoryCache = new RepositoryGuidsCache(
                        repInfo,
                        GetDataFolder(wkInfo));
                    mRepCaches.Add(repInfo, repositoryCache);
                }
                return repositoryCache;
            }
        }

        /// <summary>
        /// Fills the Guid.Empty slots left by FillCachedGuids, in order, with the server results.
        /// For example, ids [5,7,9] with only 7 cached give [Empty,g7,Empty]; the server answers
        /// [g5,g9], which fill slots 0 and 2. This relies on cached entries never being Guid.Empty,
        /// because CacheGuid skips empty Guids.
        /// </summary>
        void AddNotCachedGuids(
            IList<Guid> notCachedGuids,
            IList<Guid> objGuids)
        {
            int notCachedObjCount = 0;
            for (int i = 0; i < objGuids.Count; i++)
            {
                if (objGuids[i] != Guid.Empty)
                    continue;

                objGuids[i] = notCachedGuids[notCachedObjCount++];
            }
        }

        Guid[] GetGuidsFromServer(RepositoryInfo repInfo, long[] objIds)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                repInfo.Server);

            return itemHandler.GetObjectGuids(repInfo.Id, new LongArray(objIds));
        }

        const string CACHE_FOLDER = "cachedguids";

        static readonly GuidResolver mInstance = new GuidResolver();

        Dictionary<RepositoryInfo, RepositoryGuidsCache> mRepCaches =
            new Dictionary<RepositoryInfo, RepositoryGuidsCache>();
        object mSyncLock = new object();
    }
}
