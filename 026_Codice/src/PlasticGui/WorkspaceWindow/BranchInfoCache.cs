/*
 * Caches branch lookups for the whole process, keyed by a string built from branch id, repository
 * name and server, so views can turn branch ids into names without asking the server each time.
 * Synchronous lookups go through the private GetBranch, which reads and fills the dictionary under
 * one lock and stores null after a socket error. Queued lookups go to a lazily created
 * BranchInfoAsyncRetriever and are merged in by LoadQueuedBranches. Servers whose repository
 * lookup failed are recorded in an unavailable-server cache, which TryGetRepInfo checks before
 * calling out.
 */
using System;
using System.Collections.Generic;

using Codice;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

using PlasticGui.WorkspaceWindow.Items;

namespace PlasticGui.WorkspaceWindow
{
    public static class BranchInfoCache
    {
        /// <summary>
        /// Also drops stored nulls, so branches that failed earlier with socket errors are fetched
        /// again on the next lookup.
        /// </summary>
        public static void ClearCache()
        {
            mUnavailableServerCache.ClearCache();

            lock (mBranchInfoCacheLock)
                mBranchInfoCache.Clear();
        }

        /// <summary>
        /// Exceptions from resolving the repository propagate, while a socket error during the
        /// branch fetch gives null instead.
        /// </summary>
        public static BranchInfo GetBranch(
            RepositorySpec repSpec, long brId)
        {
            RepositoryInfo repInfo = Plastic.API.GetRepositoryInfo(repSpec);

            return GetBranch(repInfo, brId);
        }

        /// <summary>
        /// Never throws: any exception is logged as a warning, with the stack trace at debug level,
        /// and becomes an empty string just like a null branch.
        /// </summary>
        public static string GetProtectedBranchName(
            RepositorySpec repSpec, long brId)
        {
            try
            {
                BranchInfo branchInfo = GetBranch(repSpec, brId);

                if (branchInfo == null)
                    return string.Empty;

                return branchInfo.BranchName;
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "Error resolving the branch name for br:{0}@{1}. Error: {2}",
                    brId, repSpec, ex.Message);

                mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Never contacts the server; a stored null from an earlier socket failure reports false
        /// just like a missing key.
        /// </summary>
        public static bool TryGetCachedBranchName(
            RepositorySpec repSpec, long brId, out string branchName)
        {
            branchName = null;
            string hash = BuildHash(repSpec.Name, repSpec.Server, brId);

            if (!TryGetCachedBranch(hash, out BranchInfo brInfo) || brInfo == null)
                return false;

            branchName = brInfo.BranchName;
            return true;
        }

        /// <summary>
        /// Returns false when the server is marked unavailable or the branch resolves to null;
        /// non-socket exceptions from the fetch still reach the caller.
        /// </summary>
        public static bool TryGetBranchName(
            RepositorySpec repSpec, long brId, out string branchName)
        {
            if (!TryGetBranch(repSpec, brId, out BranchInfo brInfo))
            {
                branchName = null;
                return false;
            }

            if (brInfo == null)
            {
                branchName = null;
                return false;
            }

            branchName = brInfo.BranchName;
            return true;
        }

        /// <summary>
        /// Keys already present, including stored nulls, are not queued again.
        /// </summary>
        public static void QueueBranchToLoad(RepositorySpec repSpec, long brId)
        {
            string hash = BuildHash(repSpec.Name, repSpec.Server, brId);

            lock (mBranchInfoCacheLock)
            {
                if (mBranchInfoCache.ContainsKey(hash))
                    return;
            }

            GetAsyncRetriever().QueueBranchToLoad(repSpec, brId);
        }

        public static void LoadQueuedBranches()
        {
            AddBranchesToCache(GetAsyncRetriever().RetrieveRequestedBranchInfos());
        }

        public static bool HasQueuedBranches()
        {
            return GetAsyncRetriever().HasQueuedBranches();
        }

        /// <summary>
        /// A failure marks the spec in the unavailable-server cache and logs an error, so later
        /// calls for a spec that IsUnavailable flags return false without calling the server.
        /// </summary>
        internal static bool TryGetRepInfo(RepositorySpec repSpec, out RepositoryInfo repInfo)
        {
            if (mUnavailableServerCache.IsUnavailable(repSpec))
            {
                repInfo = null;
                return false;
            }

            try
            {
                repInfo = Plastic.API.GetRepositoryInfo(repSpec);
                return true;
            }
            catch (Exception ex)
            {
                mUnavailableServerCache.Add(repSpec);

                mLog.ErrorFormat(
                    "Error getting the branch name to {0}. Error: {1}",
                    repSpec, ex.Message);

                mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
            }

            repInfo = null;
            return false;
        }

        /// <summary>
        /// Example: branch 42 of repository "game" on server "host:8087" gives "42@game@host:8087";
        /// stores and lookups only meet when they pass the same name and server.
        /// </summary>
        internal static string BuildHash(string name, string server, long brId)
        {
            return string.Format("{0}@{1}@{2}", brId, name, server);
        }

        /// <summary>
        /// Returns true for a stored null as well, so callers must test the value.
        /// </summary>
        internal static bool TryGetCachedBranch(string hash, out BranchInfo branchInfo)
        {
            branchInfo = null;

            lock (mBranchInfoCacheLock)
                return mBranchInfoCache.TryGetValue(hash, out branchInfo);
        }

        /// <summary>
        /// Keys use the resolved RepositoryInfo name and server. Uncached ids are skipped, but ids
        /// cached as null add a null element, so the list can be shorter than brIds and hold nulls.
        /// </summary>
        public static List<BranchInfo> GetCachedBranches(RepositorySpec repSpec, List<long> brIds)
        {
            RepositoryInfo repInfo = Plastic.API.GetRepositoryInfo(repSpec);
            List<BranchInfo> result = new List<BranchInfo>();
            foreach (long brId in brIds)
            {
                string hash = BuildHash(repInfo.Name, repInfo.Server, brId);
                if (!TryGetCachedBranch(hash, out BranchInfo brInfo))
                    continue;

                result.Add(brInfo);
            }
            return result;
        }

        /// <summary>
        /// Existing entries win, so a queued result never overwrites a synchronous result or a
        /// stored null.
        /// </summary>
        static void AddBranchesToCache(
            Dictionary<string, BranchInfo> branches)
        {
            if (branches.Count == 0)
                return;

            lock (mBranchInfoCacheLock)
            {
                foreach (string hash in branches.Keys)
                {
                    if (mBranchInfoCache.ContainsKey(hash))
                        continue;

                    mBranchInfoCache.Add(hash, branches[hash]);
                }
            }
        }

        static bool TryGetBranch(
            RepositorySpec repSpec, long brId, out BranchInfo branchInfo)
        {
            if (!TryGetRepInfo(repSpec, out RepositoryInfo repInfo))
            {
                branchInfo = null;
                return false;
            }

            branchInfo = GetBranch(repInfo, brId);

            return branchInfo != null;
        }

        /// <summary>
        /// Check, fetch and store all run inside the lock, so two threads missing the same key
        /// cannot both call Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        static BranchInfo GetBranch(RepositoryInfo repInfo, long brId)
        {
            string hash = BuildHash(repInfo.Name, repInfo.Server, brId);

            lock (mBranchInfoCacheLock)
            {
                BranchInfo result = null;
                if (mBranchInfoCache.TryGetValue(hash, out result))
                    return result;

                try
                {
                    result = Plastic.API.GetBranchInfo(repInfo, brId);

                    // A null result is not stored, so the next call asks the server again.
                    if (result != null)
                        mBranchInfoCache.Add(hash, result);

                    return result;
                }
                catch (Exception e)
                {
                    // Only socket failures are absorbed; any other exception leaves the cache
                    // unchanged and reaches the caller.
                    if (!CmSocketError.IsSocketException(e))
                        throw;

                    // cache the "NULL" value too so we don't make networks calls that fail
                    mBranchInfoCache.Add(hash, null);

                    return null;
                }
            }
        }

        static BranchInfoAsyncRetriever GetAsyncRetriever()
        {
            if (mBranchInfoAsyncRetriever == null)
                mBranchInfoAsyncRetriever = new BranchInfoAsyncRetriever();

            return mBranchInfoAsyncRetriever;
        }

        static BranchInfoAsyncRetriever mBranchInfoAsyncRetriever;

        static Dictionary<string, BranchInfo> mBranchInfoCache =
            new Dictionary<string, BranchInfo>();
        static object mBranchInfoCacheLock = new object();
        static UnavailableServerCache mUnavailableServerCache =
            new UnavailableServerCache();

        static readonly ILog mLog = LogManager.GetLogger("Plastic");
    }
}
