/*
 * Holds one process-wide repository resolver, created lazily as a caching wrapper around a
 * resolver that queries the server for each RepositorySpec. Get, Set and Invalidate share
 * mSyncLock. Set can install any resolver, while Invalidate clears a cache only when the installed
 * instance is the caching type. Lookups check the cache first and call the server only on a miss,
 * keeping the answer until the next Invalidate.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.Common
{
    public static class RepositorySpecResolverProvider
    {
        public static IRepositorySpecResolver Get()
        {
            // This is an unlocked fast path. The second check inside the lock stops two racing
            // first callers from each creating an instance.
            if (mInstance != null)
                return mInstance;

            lock (mSyncLock)
            {
                if (mInstance != null)
                    return mInstance;

                mInstance = new CachedRepostiorySpecResolver(new RepositorySpecResolver());

                return mInstance;
            }
        }

        public static void Set(IRepositorySpecResolver resolver)
        {
            lock (mSyncLock)
            {
                mInstance = resolver;
            }
        }

        public static void Invalidate()
        {
            lock (mSyncLock)
            {
                CachedRepostiorySpecResolver resolver = mInstance as CachedRepostiorySpecResolver;

                // A resolver installed through Set that is not the caching wrapper has no cache,
                // so there is nothing to clear.
                if (resolver == null)
                    return;

                resolver.ClearCache();
            }
        }

        static object mSyncLock = new object();
        static IRepositorySpecResolver mInstance = null;
    }

    public class RepositorySpecResolver : IRepositorySpecResolver
    {
        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            // The call context opened here is ended in finally, so it is closed even when the
            // handler lookup or the query throws.
            CmCallContext callCtx = CmConnection.Get().BeginNonTransactionCall();

            try
            {
                IRepositoryHandler repHandler =
                    CmConnection.Get().GetRepositoryHandler(repSpec.Server);

                RepositoryInfo result = repHandler.GetRepositoryInfo(repSpec.Name);

                // Stamps the returned info with the server named in the spec.
                result.SetExplicitServer(repSpec.Server);

                return result;
            }
            finally
            {
                CmConnection.Get().EndNonTransactionCall(callCtx);
            }
        }
    }

    internal class CachedRepostiorySpecResolver : IRepositorySpecResolver
    {
        internal CachedRepostiorySpecResolver(
            IRepositorySpecResolver resolver)
        {
            mResolver = resolver;
            mSolvedRepositories = new Dictionary<RepositorySpec, RepositoryInfo>();
        }

        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            // A null spec returns null without touching the cache or the inner resolver.
            if (repSpec == null)
                return null;

            RepositoryInfo unCachedResult;

            if (TryGetRepositoryInfo(repSpec, out unCachedResult))
            {
                return unCachedResult;
            }

            // The inner resolver runs outside the lock, so two threads missing on the same spec
            // may both query it. The later store then overwrites the earlier one.
            unCachedResult = mResolver.GetRepInfo(repSpec);

            SetRepositoryInfo(repSpec, unCachedResult);

            return unCachedResult;
        }

        internal void ClearCache()
        {
            lock (mSyncRoot)
            {
                mSolvedRepositories.Clear();
            }
        }

        bool TryGetRepositoryInfo(RepositorySpec repSpec, out RepositoryInfo repInfo)
        {
            lock (mSyncRoot)
            {
                return mSolvedRepositories.TryGetValue(repSpec, out repInfo);
            }
        }

        void SetRepositoryInfo(RepositorySpec repSpec, RepositoryInfo repInfo)
        {
            lock (mSyncRoot)
            {
               mSolvedRepositories[repSpec] = repInfo;
            }            
        }

        readonly IRepositorySpecResolver mResolver;
        readonly object mSyncRoot = new object();
        Dictionary<RepositorySpec, RepositoryInfo> mSolvedRepositories = null;
    }
}
