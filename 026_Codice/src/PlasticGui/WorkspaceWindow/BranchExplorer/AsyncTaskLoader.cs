/*
 * Resolves, in the background, a display text for each requested branch: the title of its linked
 * issue-tracker task or, failing that, the branch comment, cached by branch name. Callers queue
 * BranchRequest values with RequestTaskInfo, which starts a worker thread if none is alive. The
 * worker drains the queue, asks the task delegate (only in TaskOnBranch mode), then fetches
 * BranchInfo for branches still unmapped, and raises TasksLoaded when the cache gained entries.
 * GetTaskInfoForBranch reads the cache. Separate locks guard the queue, the cache and the worker
 * reference, and a volatile connected flag lets each stage stop early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Codice.LogWrapper;
using Codice.Client.IssueTracker;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    /// <summary>
    /// Identifies one branch to resolve; equality is the default struct value equality over both
    /// fields, which the pending queue relies on to skip duplicates.
    /// </summary>
    public struct BranchRequest
    {
        public readonly long BranchId;
        public readonly string BranchName;

        public BranchRequest(long branchId,string branchName)
        {
            BranchId = branchId;
            BranchName = branchName;
        }

        /// <summary>
        /// Sentinel that GetPendingRequest returns when the queue is empty, so a real request must
        /// never equal (-1, empty string) or draining stops at it.
        /// </summary>
        public static readonly BranchRequest Empty = new BranchRequest(-1L,string.Empty);
    }

    public class AsyncTaskLoader
    {
        /// <summary>
        /// Raised on the worker thread, not the caller's, after a pass added at least one cache
        /// entry; handlers read the results through GetTaskInfoForBranch.
        /// </summary>
        public event TasksLoadedDelegate TasksLoaded;

        public AsyncTaskLoader(
            RepositorySpec repSpec,
            RequestTaskDelegate requestTasks,
            ExtensionWorkingMode workingMode)
        {
            mRepSpec = repSpec;
            mRequestTasksWorker = requestTasks;
            mWorkingMode = workingMode;
        }

        /// <summary>
        /// Does nothing while disconnected, which after a load failure stays the case until Clean
        /// runs. Every element of the list must be a BranchRequest, since the foreach casts each
        /// one.
        /// </summary>
        public void RequestTaskInfo(IList request)
        {
            if (!mbIsConnected)
                return;

            PushTasksRequest(request);
            LoadTasksRequest();
        }

        /// <summary>
        /// Returns null both for branches not yet resolved and for names never requested; a cached
        /// value is either a task title or a branch comment.
        /// </summary>
        public string GetTaskInfoForBranch(string fullBranchName)
        {
            string result;

            lock (mTaskCacheLock)
            {
                if (mTaskCache.TryGetValue(fullBranchName, out result))
                    return result;
            }
            return null;
        }

        /// <summary>
        /// The flag goes false first so a running worker exits at its next check; then the queue
        /// and cache are emptied and the worker gets up to 100 ms before being aborted. Setting the
        /// flag back to true re-enables requests, including after a failure.
        /// </summary>
        public void Clean()
        {
            mbIsConnected = false;

            lock (mPendingLock)
            {
                mPendingTasks.Clear();
            }

            Thread currentWorkThread;

            lock (mWorkLock)
            {
                currentWorkThread = mWorkThread;
                mWorkThread = null;
            }

            AbortCurrentLoad(currentWorkThread);

            lock (mTaskCacheLock)
            {
                mTaskCache.Clear();
            }

            mbIsConnected = true;
        }

        void OnTasksLoaded()
        {
            if (TasksLoaded != null)
            {
                TasksLoaded();
            }
        }

        /// <summary>
        /// Queues only branches that are neither cached nor already pending; a null list is
        /// ignored. The two locks are taken separately, so the cache check and the enqueue are not
        /// one atomic step.
        /// </summary>
        void PushTasksRequest(IList requests)
        {
            if (requests == null)
                return;

            foreach (BranchRequest request in requests)
            {
                lock (mTaskCacheLock)
                {
                    if (mTaskCache.ContainsKey(request.BranchName))
                        continue;
                }

                lock (mPendingLock)
                {
                    if (mPendingTasks.Contains(request))
                        continue;

                    mPendingTasks.Enqueue(request);
                }
            }
        }

        /// <summary>
        /// Starts a worker only when work is pending, no worker is alive and the loader is
        /// connected; otherwise queued requests are left to the running worker, which loops until
        /// the queue is empty.
        /// </summary>
        void LoadTasksRequest()
        {
            lock (mPendingLock)
            {
                if (mPendingTasks.Count == 0)
                    return;
            }

            lock (mWorkLock)
            {
                if (IsLoadInProgress())
                    return;

                if (!mbIsConnected)
                {
                    lock (mPendingLock)
                    {
                        mPendingTasks.Clear();
                    }
                    return;
                }

                // The reference is stored under mWorkLock so IsLoadInProgress and Clean see it.
                mWorkThread = PlasticThreadFactory.CreateNewThread(LoadTasks);

                mWorkThread.Start();
            }
        }

        bool IsLoadInProgress()
        {
            lock (mWorkLock)
            {
                return mWorkThread != null && mWorkThread.IsAlive;
            }
        }

        /// <summary>
        /// Gives the thread 100 ms to end on its own before Thread.Abort; any exception from
        /// joining or aborting is swallowed.
        /// </summary>
        static void AbortCurrentLoad(Thread workThread)
        {
            try
            {
                if (workThread == null || !workThread.IsAlive)
                    return;

                if (workThread.Join(100))
                    return;

                workThread.Abort();
            }
            catch { }
        }

        /// <summary>
        /// Each pass drains the queue, maps names to tasks in TaskOnBranch mode, caches task
        /// titles, fetches BranchInfo for branches without a task and caches their comments, then
        /// notifies. It returns once a pass finds the queue empty. The connected flag is rechecked
        /// between remote calls so Clean can stop it promptly.
        /// </summary>
        void LoadTasks()
        {
            try
            {
                while (mbIsConnected)
                {
                    List<BranchRequest> unResolvedBranches =
                        GetPendingUnResolvedBranches();

                    if (unResolvedBranches.Count == 0)
                        return;

                    if (!mbIsConnected)
                        return;

                    // Outside TaskOnBranch mode no task lookup happens and refsFound stays null,
                    // so every drained branch falls through to the BranchInfo fetch.
                    Dictionary<string, PlasticTask> refsFound =
                        mWorkingMode == ExtensionWorkingMode.TaskOnBranch ?
                        mRequestTasksWorker(GetUnresolvedTask(unResolvedBranches)) : null;

                    if (!mbIsConnected)
                        return;

                    bool bSomethingUpdated = UpdateCacheWithTasks(refsFound);

                    if (!mbIsConnected)
                        return;

                    List<BranchInfo> solvedBranches = GetPendingBranches(
                        mRepSpec, GetUnresolvedBranchIds(unResolvedBranches, refsFound, mWorkingMode));

                    if (!mbIsConnected)
                        return;

                    bSomethingUpdated |= UpdateCacheWithBranches(solvedBranches);

                    if (!mbIsConnected)
                        return;

                    if (bSomethingUpdated)
                        OnTasksLoaded();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any failure disconnects the loader and drops pending requests; later
                // RequestTaskInfo calls are ignored until Clean.
                mbIsConnected = false;
                mLog.Error(ex.Message);
                mLog.Debug(ex.StackTrace);
                lock (mPendingLock)
                {
                    mPendingTasks.Clear();
                }
            }
            finally
            {
                lock (mWorkLock)
                {
                    // Clears the reference only if it still points to this thread, since Clean may
                    // already have cleared it and a new worker may be running.
                    if (mWorkThread == Thread.CurrentThread)
                        mWorkThread = null;
                }
            }
        }

        static List<string> GetUnresolvedTask(List<BranchRequest> unresolvedBranches)
        {
            List<string> itemSpecs = new List<string>(unresolvedBranches.Count);
            foreach (BranchRequest request in unresolvedBranches)
                itemSpecs.Add(request.BranchName);

            return itemSpecs;
        }

        /// <summary>
        /// Drains the whole queue in one go, dropping requests that an earlier pass cached in the
        /// meantime.
        /// </summary>
        List<BranchRequest> GetPendingUnResolvedBranches()
        {
            List<BranchRequest> unresolvedBranches = new List<BranchRequest>();

            BranchRequest request;
            while (!(request = GetPendingRequest()).Equals(BranchRequest.Empty))
            {
                lock (mTaskCacheLock)
                {
                    if (mTaskCache.ContainsKey(request.BranchName))
                        continue;
                }
                unresolvedBranches.Add(request);
            }

            return unresolvedBranches;
        }

        static List<BranchInfo> GetPendingBranches(
            RepositorySpec repSpec,
            List<long> pendingBranchesIds)
        {
            return pendingBranchesIds.Count == 0 ?
                new List<BranchInfo>() :
                Plastic.API.GetBranchInfos(repSpec, pendingBranchesIds);
        }

        /// <summary>
        /// Example: requests A (id 1) and B (id 2) with mapping {A: task, B: null} give [2]. Only a
        /// non-null task excludes a branch; with a null mapping every id is returned.
        /// </summary>
        static List<long> GetUnresolvedBranchIds(
            List<BranchRequest> pendingBranches,
            Dictionary<string, PlasticTask> alreadyMapped,
            ExtensionWorkingMode workingMode)
        {
            List<long> unresolvedBranchIds = new List<long>();
            foreach (BranchRequest branch in pendingBranches)
            {
                if (alreadyMapped != null
                    && workingMode == ExtensionWorkingMode.TaskOnBranch
                    && alreadyMapped.ContainsKey(branch.BranchName)
                    && alreadyMapped[branch.BranchName] != null)
                    continue;

                unresolvedBranchIds.Add(branch.BranchId);
            }

            return unresolvedBranchIds;
        }

        BranchRequest GetPendingRequest()
        {
            lock (mPendingLock)
            {
                if (mPendingTasks.Count == 0)
                    return BranchRequest.Empty;

                return mPendingTasks.Dequeue();
            }
        }

        /// <summary>
        /// Stores task titles keyed by branch name; null tasks and names already cached are
        /// skipped, leaving them to the BranchInfo fallback. Returns whether anything was added.
        /// </summary>
        bool UpdateCacheWithTasks(
            Dictionary<string, PlasticTask> mapping)
        {
            if (mapping == null || mapping.Count == 0)
                return false;

            bool bSomethingAdded = false;

            lock (mTaskCacheLock)
            {
                foreach (KeyValuePair<string, PlasticTask> kvp in mapping)
                {
                    if (mTaskCache.ContainsKey(kvp.Key))
                        continue;

                    if (kvp.Value == null)
                        continue;

                    bSomethingAdded = true;

                    mTaskCache[kvp.Key] = kvp.Value.Title;
                }
            }

            return bSomethingAdded;
        }

        /// <summary>
        /// Stores each branch comment under its BranchName unless that name is already cached, so a
        /// task title set earlier wins.
        /// </summary>
        bool UpdateCacheWithBranches(List<BranchInfo> solvedBranchInfos)
        {
            if (solvedBranchInfos.Count == 0)
                return false;

            bool bSomethingAdded = false;

            lock (mTaskCacheLock)
            {
                foreach (BranchInfo solvedBranch in solvedBranchInfos)
                {
                    if (mTaskCache.ContainsKey(solvedBranch.BranchName))
                        continue;

                    bSomethingAdded = true;

                    mTaskCache.Add(solvedBranch.BranchName, solvedBranch.Comment);
                }
            }

            return bSomethingAdded;
        }

        readonly ExtensionWorkingMode mWorkingMode;
        readonly RepositorySpec mRepSpec;
        readonly RequestTaskDelegate mRequestTasksWorker;

        Thread mWorkThread;

        /// <summary>
        /// Volatile because the worker polls it while other threads change it.
        /// </summary>
        volatile bool mbIsConnected = true;

        object mWorkLock = new object();
        object mPendingLock = new object();
        object mTaskCacheLock = new object();

        Queue<BranchRequest> mPendingTasks = new Queue<BranchRequest>();
        /// <summary>
        /// Branch name to display text, shared by the worker and readers under mTaskCacheLock.
        /// </summary>
        Dictionary<string, string> mTaskCache = new Dictionary<string, string>();

        static ILog mLog = LogManager.GetLogger("AsyncTaskLoader");
    }
}
