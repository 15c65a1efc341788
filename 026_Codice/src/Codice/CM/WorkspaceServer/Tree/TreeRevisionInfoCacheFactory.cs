/*
 * Keeps one process-wide cache of RevisionInfo per repository, keyed by revision id, so callers
 * share a single instance for each revision. All reads and writes of the caches lock mSyncLock on
 * the instance that owns them. Add returns the canonical instance: the first one seen is stored,
 * and later ones with the same id update the stored owner and type and get the stored one back.
 * Repositories match by name and server, not by reference.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class TreeRevisionInfoCacheFactory : IWorkspaceRevisionInfoCache
    {
        /// <summary>
        /// Returns a separate instance with its own caches, not the shared singleton.
        /// </summary>
        public static IWorkspaceRevisionInfoCache BuildForTesting()
        {
            return new TreeRevisionInfoCacheFactory();
        }

        public static void ClearAllForTesting()
        {
            ClearAll();
        }

        /// <summary>
        /// Removes every repository entry. ClearRepository, by contrast, only empties one
        /// repository's revisions and keeps its entry.
        /// </summary>
        public static void ClearAll()
        {
            lock (mInstance.mSyncLock)
            {
                mInstance.mCaches.Clear();
            }
        }

        internal static void ClearRepository(RepositorySpec repSpec)
        {
            lock (mInstance.mSyncLock)
            {
                Dictionary<long, RevisionInfo> cache;

                if (!mInstance.mCaches.TryGetValue(repSpec, out cache))
                    return;

                cache.Clear();
            }
        }

        internal static TreeRevisionInfoCacheFactory Get()
        {
            return mInstance;
        }

        public bool TryGet(RepositorySpec repSpec, long revId, out RevisionInfo revInfo)
        {
            lock (mSyncLock)
            {
                Dictionary<long, RevisionInfo> cache;

                if (!mCaches.TryGetValue(repSpec, out cache))
                {
                    revInfo = null;
                    return false;
                }

                return cache.TryGetValue(revId, out revInfo);
            }
        }

        /// <summary>
        /// Checked-out revisions and negative ids are returned unchanged and never cached. A
        /// cacheable revision with a null Owner throws before the lock is taken.
        /// </summary>
        public RevisionInfo Add(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (revInfo.CheckedOut || revInfo.Id < 0)
                return revInfo;

            if (revInfo.Owner == null)
                throw new Exception("The revInfo.Owner is null before the cache");

            lock (mSyncLock)
            {
                Dictionary<long, RevisionInfo> cache;

                if (!mCaches.TryGetValue(repSpec, out cache))
                {
                    cache = new Dictionary<long, RevisionInfo>();

                    mCaches[repSpec] = cache;

                    cache[revInfo.Id] = revInfo;
                    return revInfo;
                }

                RevisionInfo cachedRevInfo;

                if (!cache.TryGetValue(revInfo.Id, out cachedRevInfo))
                {
                    cache[revInfo.Id] = revInfo;
                    return revInfo;
                }

                // The cached instance takes the newcomer's owner and type, so every holder of it
                // sees the update. Example: a cached rev 42 with type file, added again with
                // another owner and type directory, comes back as the cached object now holding
                // the new owner and directory type.
                if (!object.ReferenceEquals(cachedRevInfo.Owner, revInfo.Owner))
                {
                    cachedRevInfo.Owner = revInfo.Owner;
                }

                if (cachedRevInfo.Type != revInfo.Type)
                    cachedRevInfo.Type = revInfo.Type;

                return cachedRevInfo;
            }
        }

        static readonly TreeRevisionInfoCacheFactory mInstance = new TreeRevisionInfoCacheFactory();

        readonly Dictionary<RepositorySpec, Dictionary<long, RevisionInfo>> mCaches =
            new Dictionary<RepositorySpec, Dictionary<long, RevisionInfo>>(
                new CacheEqualityComparer());

        readonly object mSyncLock = new object();

        TreeRevisionInfoCacheFactory()
        {
        }

        /// <summary>
        /// Hashes only on Name; this stays consistent with Equals because specs that are equal
        /// always share a Name.
        /// </summary>
        class CacheEqualityComparer : IEqualityComparer<RepositorySpec>
        {
            public bool Equals(RepositorySpec x, RepositorySpec y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                return x.Name == y.Name && x.Server == y.Server;
            }

            public int GetHashCode(RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
