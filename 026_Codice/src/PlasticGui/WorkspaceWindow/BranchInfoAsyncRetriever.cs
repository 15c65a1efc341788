/*
 * Collects branch-info requests from any thread and resolves them later in batches. Requests are
 * queued under a lock. RetrieveRequestedBranchInfos takes and clears the whole queue, groups ids
 * by repository without duplicates, and skips ids already in BranchInfoCache. It loads the rest
 * with one API call per repository. Results are keyed by the cache hash string, and the value is
 * null for a branch that failed to load or was not returned.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow
{
    internal class AsyncBranchInfoLoadRequest
    {
        internal RepositorySpec RepSpec;
        internal long BrId;

        internal AsyncBranchInfoLoadRequest(RepositorySpec repSpec, long brId)
        {
            RepSpec = repSpec;
            BrId = brId;
        }
    }

    internal class BranchInfoAsyncRetriever
    {
        internal BranchInfoAsyncRetriever()
        {
            mPendingBranchesToLoad = new List<AsyncBranchInfoLoadRequest>();
        }

        internal bool HasQueuedBranches()
        {
            lock (mPendingBranchesLock)
            {
                return mPendingBranchesToLoad.Count > 0;
            }
        }

        internal void QueueBranchToLoad(RepositorySpec repSpec, long brId)
        {
            lock (mPendingBranchesLock)
            {
                mPendingBranchesToLoad.Add(new AsyncBranchInfoLoadRequest(repSpec, brId));
            }
        }

        /// <summary>
        /// Copies and clears the queue inside the lock, then does the slow loading outside it.
        /// Requests queued in the meantime are handled by the next call.
        /// </summary>
        internal Dictionary<string, BranchInfo> RetrieveRequestedBranchInfos()
        {
            List<AsyncBranchInfoLoadRequest> branchesToLoad;

            lock (mPendingBranchesLock)
            {
                if (mPendingBranchesToLoad.Count == 0)
                    return new Dictionary<string, BranchInfo>();

                branchesToLoad = new List<AsyncBranchInfoLoadRequest>(mPendingBranchesToLoad);
                mPendingBranchesToLoad.Clear();
            }

            return RetrieveBranchesBatch(SortBranchesBatch(branchesToLoad));
        }

        /// <summary>
        /// Groups requests by repository and drops repeated ids. For example, (R,5), (R,5), (R,7)
        /// becomes R -&gt; [5, 7].
        /// </summary>
        Dictionary<RepositorySpec, List<long>> SortBranchesBatch(
            List<AsyncBranchInfoLoadRequest> branchesToLoad)
        {
            Dictionary<RepositorySpec, List<long>> result =
                new Dictionary<RepositorySpec, List<long>>();

            foreach (AsyncBranchInfoLoadRequest request in branchesToLoad)
            {
                if (!result.ContainsKey(request.RepSpec))
                    result.Add(request.RepSpec, new List<long>());

                List<long> repBranchesToLoad = result[request.RepSpec];

                if (repBranchesToLoad.Contains(request.BrId))
                    continue;

                repBranchesToLoad.Add(request.BrId);
            }

            return result;
        }

        Dictionary<string, BranchInfo> RetrieveBranchesBatch(
            Dictionary<RepositorySpec, List<long>> branchesToLoad)
        {
            Dictionary<string, BranchInfo> result =
                new Dictionary<string, BranchInfo>();

            foreach (RepositorySpec repSpec in branchesToLoad.Keys)
            {
                List<long> repBranchesToLoad = branchesToLoad[repSpec];

                if (repBranchesToLoad == null || repBranchesToLoad.Count == 0)
                    continue;

                LoadBranches(repSpec, repBranchesToLoad, result);
            }

            return result;
        }

        void LoadBranches(
            RepositorySpec repSpec,
            List<long> brIds,
            Dictionary<string, BranchInfo> storedBranches)
        {
            RepositoryInfo repInfo;

            // Repositories that BranchInfoCache does not know are skipped, so their ids get no
            // entry in the result.
            if (!BranchInfoCache.TryGetRepInfo(repSpec, out repInfo))
                return;

            Dictionary<long, string> hashes = BuildHashes(repInfo, brIds);

            // Ids already cached are not loaded and get no entry in the result.
            List<long> notCachedBranchesToLoad =
                RemoveAlreadyLoadedBranchIds(hashes);

            try
            {
                List<BranchInfo> loadedBranches =
                    Plastic.API.GetBranchInfos(repInfo, notCachedBranchesToLoad)
                    ?? new List<BranchInfo>();

                // Every id sent to the API gets an entry. The entry is null if the batch did not
                // include that id.
                foreach (long brId in notCachedBranchesToLoad)
                {
                    BranchInfo brInfo = GetBranchInfoFromBatchLoad(brId, loadedBranches);

                    storedBranches.Add(hashes[brId], brInfo);
                }
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Unable to retrieve BranchInfo batch from repository {0}: {1}", repSpec, ex.Message);
                mLog.Debug(ex.StackTrace);

                // After a failure, ids not yet stored get null, so each uncached id still has an
                // entry. The ContainsKey check avoids adding an id twice when it was stored before
                // the exception.
                foreach (long brId in notCachedBranchesToLoad)
                {
                    if (!storedBranches.ContainsKey(hashes[brId]))
                        storedBranches.Add(hashes[brId], null);
                }
            }
        }

        Dictionary<long, string> BuildHashes(
            RepositoryInfo repInfo, List<long> brIds)
        {
            Dictionary<long, string> result = new Dictionary<long, string>();

            foreach (long brId in brIds)
            {
                result.Add(brId, BranchInfoCache.BuildHash(repInfo.Name, repInfo.Server, brId));
            }

            return result;
        }

        List<long> RemoveAlreadyLoadedBranchIds(Dictionary<long, string> hashes)
        {
            List<long> notCachedBranchIds = new List<long>();

            BranchInfo cachedBranchInfo;

            foreach (long brId in hashes.Keys)
            {
                if (!BranchInfoCache.TryGetCachedBranch(
                        hashes[brId], out cachedBranchInfo))
                    notCachedBranchIds.Add(brId);
            }

            return notCachedBranchIds;
        }

        /// <summary>
        /// Linear search through the loaded batch. Returns null when the id is absent.
        /// </summary>
        BranchInfo GetBranchInfoFromBatchLoad(long brId, List<BranchInfo> branchInfos)
        {
            foreach (BranchInfo branchInfo in branchInfos)
            {
                if (branchInfo.BranchId == brId)
                    return branchInfo;
            }

            return null;
        }

        /// <summary>
        /// Shared between threads, and only read or changed while mPendingBranchesLock is held.
        /// </summary>
        List<AsyncBranchInfoLoadRequest> mPendingBranchesToLoad;
        object mPendingBranchesLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("BranchInfoAsyncRetriever");
    }
}
