/*
 * Runs queued per-connection methods on a pool of background worker threads behind one shared
 * instance. EnqueueWork adds a WorkItem under the queue lock and either pulses an idle worker or,
 * through StartPoolThread and GetThreadsToCreate, starts one or more threads, up to ten times
 * MaxThreads. Each WorkerThread loops: GetWork waits up to 60 s for an item, the item is recorded
 * in ThreadsAttendingMethod while it runs, and then it is removed. An idle thread quits on timeout
 * once the pool is above MinThreads. The queue object is the lock for the queue, the thread list
 * and the stop flag. Free stops the pool and wakes, joins or interrupts every worker.
 */
using System.Collections.Generic;
using System.Threading;

namespace PlasticPipe.Server
{
    public class WorkerThreadPool
    {
        /// <summary>
        /// Creates the shared pool on first call. After Free clears mSharedPool, the next call
        /// builds a fresh pool.
        /// </summary>
        public static WorkerThreadPool Get()
        {
            lock (mGlobalLock)
            {
                if (mSharedPool == null)
                {
                    mSharedPool = new WorkerThreadPool();
                }
            }

            return mSharedPool;
        }

        public static void Stop()
        {
            lock (mGlobalLock)
            {
                if (mSharedPool == null)
                    return;

                // Free takes mGlobalLock again. This is allowed because Monitor locks are
                // re-entrant on the same thread.
                mSharedPool.Free();
            }
        }

        public string GetStatus()
        {
            lock (mEnqueuedWorkItems)
            {
                return string.Format("{0} requests enqueued. {1} worker threads ({2} free)",
                    mEnqueuedWorkItems.Count, mThreadsCreated.Count, mFreeThreads);
            }
        }

        public void GetStatus(
            out int enqueuedWorkItemsCount,
            out int runningThreadsCount,
            out int freeThreads)
        {
            lock (mEnqueuedWorkItems)
            {
                enqueuedWorkItemsCount = mEnqueuedWorkItems.Count;
                runningThreadsCount = mThreadsCreated.Count;
                freeThreads = mFreeThreads;
            }
        }

        /// <summary>
        /// Locks are taken as mGlobalLock then the queue lock. Once stopped, EnqueueWork throws and
        /// waiting workers leave.
        /// </summary>
        internal void Free()
        {
            List<Thread> threads;
            lock (mGlobalLock)
            {
                lock (mEnqueuedWorkItems)
                {
                    mbStopped = true;
                    mEnqueuedWorkItems.Clear();

                    // The copy is taken before mThreadsCreated is cleared, so the join loop below
                    // still has the threads to wait for.
                    threads = new List<Thread>(mThreadsCreated);

                    // PulseAll wakes every worker in Monitor.Wait. Each sees mbStopped and returns
                    // null from GetWork.
                    Monitor.PulseAll(mEnqueuedWorkItems);

                    mThreadsCreated.Clear();
                }

                mLog.DebugFormat("WorkerThreadPool finishing. Finishing {0} threads", threads.Count);

                foreach (Thread t in threads)
                {
                    // Join waits at most 100 ms per thread. A thread still busy is interrupted,
                    // and WorkerThread.Run catches ThreadInterruptedException and exits quietly.
                    if (!t.Join(100))
                    {
                        t.Interrupt();
                    }
                }

                mLog.DebugFormat("WorkerThreadPool. {0} threads finished", threads.Count);

                if (this == mSharedPool)
                    mSharedPool = null;
            }
        }

        internal interface IConnectionFromClient
        {
            bool IsAlive();
            long GetConnId();
        }

        /// <summary>
        /// Called with the connection and the method to run for it. The method runs later on a pool
        /// thread, not on the caller's thread.
        /// </summary>
        internal void EnqueueWork(
            IConnectionFromClient conn, ThreadStart threadStart)
        {
            lock (mEnqueuedWorkItems)
            {
                if (mbStopped)
                    throw new System.Exception("Server channel stopped");

                WorkItem workItem = new WorkItem();
                workItem.Method = threadStart;
                workItem.Conn = conn;
                mEnqueuedWorkItems.Enqueue(workItem);

                mLog.DebugFormat(
                    "Enqueued new work. Enqueued: {0} Worker threads: {1} ({2} free). conn {3,4}",
                    mEnqueuedWorkItems.Count, mThreadsCreated.Count,
                    mFreeThreads, conn.GetConnId());

                // mFreeThreads counts workers inside GetWork. For example, 3 idle workers and 2
                // queued items means one pulse is enough, and no thread is started.
                if (mEnqueuedWorkItems.Count <= mFreeThreads)
                {
                    mLog.DebugFormat(
                        "There are {0} free threads - not starting a new one. Enqueued: {1}. conn {2,4}",
                        mFreeThreads, mEnqueuedWorkItems.Count, conn.GetConnId());

                    Monitor.Pulse(mEnqueuedWorkItems);
                    return;
                }

                // StartPoolThread runs while the queue lock is held, so the counts it reads cannot
                // change under it. A false result leaves the item queued until a busy worker comes
                // back to GetWork.
                if (StartPoolThread())
                    return;

                mLog.DebugFormat(
                    "Max threads have been reached. No new thread is created. Waiting for a free thread. conn {0,4}",
                    conn.GetConnId());
            }
        }

        public int GetMaxThreads()
        {
            return MaxThreads;
        }

        public void SetMaxThreads(int val)
        {
            MaxThreads = val;

            mLog.InfoFormat("ThreadPool MaxThreads = {0}", val);
        }

        public void SetMinThreads(int val)
        {
            MinThreads = val;

            mLog.InfoFormat("ThreadPool MinThreads = {0}", val);
        }

        /// <summary>
        /// Busy threads divided by the larger of created threads and MaxThreads. For example, 4
        /// busy threads with 10 created and MaxThreads 16 gives 4/16 = 0.25.
        /// </summary>
        public double GetPerUnitOfThreadsBusyMoreThanTheseSeconds(int sec)
        {
            int count = mThreadsAttendingMethod.NumOfThreadsBusyMoreThanTheseSeconds(sec);

            int maxRelavantThreads = System.Math.Max(mThreadsCreated.Count, MaxThreads);
            return (double)count / (double)maxRelavantThreads;
        }

        public int NumOfThreadsBusyMoreThanTheseSeconds(int sec)
        {
            return mThreadsAttendingMethod.NumOfThreadsBusyMoreThanTheseSeconds(sec);
        }

        public List<int> AllThreadIdsBusyMoreThanTheseSeconds(int sec)
        {
            return mThreadsAttendingMethod.IdOfThreadsBusyMoreThanTheseSeconds(sec);
        }

        /// <summary>
        /// Compares the connection by reference against the work of every thread that is currently
        /// running a method.
        /// </summary>
        internal bool IsConnectionRunningMethod(IConnectionFromClient conn)
        {
            return mThreadsAttendingMethod.FindByConn(conn) != null;
        }

        /// <summary>
        /// The thread counts as free from entry until it returns. The finally block undoes the
        /// increment on every exit path, including returns and exceptions.
        /// </summary>
        WorkItem GetWork()
        {
            Interlocked.Increment(ref mFreeThreads);

            try
            {
                lock (mEnqueuedWorkItems)
                {
                    while (true)
                    {
                        WorkItem workItem = null;
                        if (mEnqueuedWorkItems.Count > 0)
                            workItem = DequeueWork();

                        if (workItem != null)
                            return workItem;

                        // Wait returns true when pulsed and false after the 60 s ThreadWaitTime.
                        // It releases the queue lock while waiting.
                        if (Monitor.Wait(mEnqueuedWorkItems, ThreadWaitTime))
                        {
                            // No sense in waiting when the application is exiting or the pool is shutting down
                            if (mbStopped)
                            {
                                mLog.DebugFormat(
                                    "Thread pool stopped. Thread leaving");
                                return null;
                            }

                            // else another thread is waiting...so just continue to wait for more work
                        }
                        else
                        {
                            // Thread had to wait and nothing got queued
                            // If it is still not stopped not min number of threads, wait again
                            // Else leave
                            if (ReleaseThread(Thread.CurrentThread))
                                return null;
                        }
                    }
                }
            }
            finally
            {
                // Interlocked keeps the counter consistent with the unlocked increment at the top
                // of the method.
                Interlocked.Decrement(ref mFreeThreads);
            }
        }

        /// <summary>
        /// The caller must hold the queue lock. Returns true if at least one new thread was
        /// started.
        /// </summary>
        bool StartPoolThread()
        {
            int threadsToCreate = GetThreadsToCreate(
                mThreadsCreated.Count, MaxThreads,
                mThreadsAttendingMethod, mEnqueuedWorkItems);

            if (threadsToCreate == 0)
                return false;

            for (int i = 0; i < threadsToCreate; i++)
            {
                WorkerThread worker = new WorkerThread(this, mThreadsAttendingMethod);
                Thread newThread = new Thread(new ThreadStart(worker.Run));
                try
                {
                    newThread.IsBackground = true;
                    mLog.DebugFormat("Creating a new thread. Count: {0}. ThId: {1}",
                        mThreadsCreated.Count, newThread.ManagedThreadId);

                    newThread.Start();

                    // A thread is added only after Start succeeds, so a failed start is never
                    // counted.
                    mThreadsCreated.Add(newThread);
                }
                catch (System.Exception ex)
                {
                    mLog.ErrorFormat(
                        "Failing to create a new thread. Count: {0}. ThId: {1}. Error:{2}",
                        mThreadsCreated.Count, newThread.ManagedThreadId, ex.Message);
                    // Stops at the first failure. Threads already started in this call still count
                    // as success.
                    return i > 0;
                }
            }

            return true;
        }

        // Determine the amount of threads to create
        // based on the queue, the running threads and the max allowed threads.
        static int GetThreadsToCreate(
            int runningThreadsCount, int maxThreadsAllowed,
            ThreadsAttendingMethod activeThreads,
            Queue<WorkItem> enqueuedRequests)
        {
            // Below MaxThreads, exactly one thread is added per enqueue that found no idle worker.
            // For example, with MaxThreads 16 and 5 running, the result is 1.
            if (runningThreadsCount < maxThreadsAllowed)
                return 1;

            // The hard cap is ten times MaxThreads. With MaxThreads 16, nothing is created once
            // 160 threads exist. threadDelta is the room left under that cap.
            int maxThreadsAllowedEver = maxThreadsAllowed * 10;
            if (maxThreadsAllowed > 0 && runningThreadsCount >= maxThreadsAllowedEver)
            {
                mLog.WarnFormat(
                    "Max number of threads created reached! We only allow 10 times the MaxThreads. Current: {0}. Max: {1}.Will not create more threads",
                    runningThreadsCount, maxThreadsAllowed);

                return 0;
            }

            int threadDelta = maxThreadsAllowedEver - runningThreadsCount;

            int queuedCount = enqueuedRequests.Count;
            // Burst case: if the queue is at least five times the thread count, the pool doubles.
            // For example, 20 running and 100 queued gives min(20, 140) = 20 new threads.
            if (queuedCount >= 5 * runningThreadsCount)
            {
                int delta = System.Math.Min(runningThreadsCount, threadDelta);
                mLog.WarnFormat(
                    "The amount of requests is much bigger than the amount of running threads ({0} / {1}). Spawning {2} new. Something must be going wrong.",
                    queuedCount, runningThreadsCount, delta);

                return delta;
            }

            // Peek is safe here because the only caller runs right after EnqueueWork has added an
            // item. The head of the queue is the item that has waited longest.
            System.TimeSpan ellapsed = System.DateTime.UtcNow - enqueuedRequests.Peek().EnqueueTime;

            if (ellapsed.TotalSeconds > 5)
            {
                // When the oldest item has waited over 5 s, half the queue is started, capped by
                // MaxThreads and the room left. For example, 30 queued with MaxThreads 16 gives
                // min(15, 16) = 15. A single queued item gives 1.
                int newThreads = queuedCount == 1 ? 1 :
                    System.Math.Min(
                      System.Math.Min(queuedCount / 2, maxThreadsAllowed), threadDelta);

                mLog.WarnFormat(
                    "The requests are waiting for too long: {0}ms (Queue size {1} - Running threads {2}). Spawning {3} new. Something must be going wrong.",
                    ellapsed.TotalMilliseconds, queuedCount, runningThreadsCount, newThreads);

                return newThreads;
            }

            // runningThreadsCount is at least MaxThreads at this point, so it is not zero when
            // MaxThreads is positive.
            double percentageOfOverloadedThreads =
                activeThreads.NumOfThreadsBusyMoreThanTheseSeconds(5) /
                (double)runningThreadsCount;

            if (percentageOfOverloadedThreads >= 0.75)
            {
                // When three quarters or more of the threads have run one method for over 5 s, up
                // to the whole queue is started, capped by MaxThreads and the cap room. For
                // example, 12 of 16 busy with 4 queued gives 4.
                int newThreads = System.Math.Min(
                      System.Math.Min(queuedCount, maxThreadsAllowed), threadDelta);

                mLog.WarnFormat(
                    "{0:P} threads are busy attending methods. Spawning {1} new. Something must be going wrong.",
                    percentageOfOverloadedThreads, newThreads);
                return newThreads;
            }

            // A head item that waited under 1 s is treated as normal, so no thread is created.
            // Waits from 1 to 5 s add one thread.
            if (ellapsed.TotalSeconds < 1)
                return 0;

            mLog.WarnFormat(
                "The requests are starting to wait too much ({0}ms).Spawning 1 new. Something must be going wrong.",
                ellapsed.TotalMilliseconds);
            return 1;
        }

        /// <summary>
        /// The caller holds the queue lock and has seen a non-empty queue. Items whose connection
        /// is no longer alive are dropped and their connection is finished, and the loop keeps
        /// going until a live item is found or the queue empties.
        /// </summary>
        WorkItem DequeueWork()
        {
            WorkItem workItem;
            do
            {
                workItem = mEnqueuedWorkItems.Dequeue();

                if (!workItem.Conn.IsAlive())
                {
                    mChannelLog.DebugFormat(
                        "Request dequed in {0} but conn was closed, cancelling. Queued {1}. conn {2,4}",
                        System.DateTime.UtcNow - workItem.EnqueueTime,
                        mEnqueuedWorkItems.Count, workItem.Conn.GetConnId());

                    (workItem.Conn as ConnectionFromClientList.IConnection).FinishConn();

                    workItem = null;
                }

            } while (workItem == null && mEnqueuedWorkItems.Count > 0);

            // Null here means every remaining item belonged to a closed connection. GetWork then
            // goes back to waiting.
            if (workItem == null && mEnqueuedWorkItems.Count == 0)
            {
                mLog.Debug("Request queue is empty");
                return null;
            }

            mLog.DebugFormat(
                "Request dequeued. It was waiting for {0}. Queued requests: {1}. ThId: {2}. conn {3,4}",
                System.DateTime.UtcNow - workItem.EnqueueTime, mEnqueuedWorkItems.Count,
                Thread.CurrentThread.ManagedThreadId, workItem.Conn.GetConnId());

            return workItem;
        }

        /// <summary>
        /// Called under the queue lock after a wait timed out. For example, with MinThreads 8, a
        /// thread in a pool of 8 stays, while one in a pool of 9 leaves and the pool drops to 8.
        /// </summary>
        bool ReleaseThread(Thread t)
        {
            // Should leave only if idle and we are over the min number of threads
            // Also, if the pool has shut down, we better leave
            if (!mbStopped && mThreadsCreated.Count <= MinThreads)
                return false;

            // remove the thread not allowing any further call
            mThreadsCreated.Remove(t);

            mLog.DebugFormat(
                "Thread leaving. {0} still running", mThreadsCreated.Count);

            return true;
        }

        void InitThreadRange()
        {
            // -1 marks a value that has not been set. For example, 8 processors gives MaxThreads
            // 32 and MinThreads 8.
            if (MaxThreads == -1)
            {
                // processor count will never change for the lifetime of this instance
                SetMaxThreads(System.Environment.ProcessorCount * 4);
            }

            if (MinThreads == -1)
            {
                // processor count will never change for the lifetime of this instance
                SetMinThreads(System.Environment.ProcessorCount);
            }
        }

        class WorkItem
        {
            internal System.Threading.ThreadStart Method;
            internal IConnectionFromClient Conn;
            /// <summary>
            /// Set to UTC at construction, so it records when EnqueueWork created the item. It is
            /// used to measure queue wait times.
            /// </summary>
            internal readonly System.DateTime EnqueueTime = System.DateTime.UtcNow;
        }

        /// <summary>
        /// Holds one entry per thread that is currently running a work item. The list is guarded by
        /// its own lock, separate from the queue lock.
        /// </summary>
        class ThreadsAttendingMethod
        {
            internal class ThreadAttendingMethod
            {
                internal WorkItem Work;
                internal System.Threading.Thread RunningThread;
                /// <summary>
                /// Local time, compared only with DateTime.Now in the busy-time queries, so both
                /// sides use the same clock.
                /// </summary>
                internal readonly System.DateTime Started = System.DateTime.Now;
            }

            List<ThreadAttendingMethod> mList = new List<ThreadAttendingMethod>();

            internal void Add(WorkItem workItem)
            {
                lock (mList)
                {
                    ThreadAttendingMethod threadInfo = new ThreadAttendingMethod();
                    threadInfo.Work = workItem;
                    threadInfo.RunningThread = Thread.CurrentThread;
                    mList.Add(threadInfo);
                }
            }

            /// <summary>
            /// Removes the newest entry for the calling thread. It must run on the same thread that
            /// called Add, as WorkerThread.Run does in its finally block.
            /// </summary>
            internal void Remove()
            {
                int threadId = Thread.CurrentThread.ManagedThreadId;
                lock (mList)
                {
                    for (int i = mList.Count - 1; i >= 0; i--)
                    {
                        if (mList[i].RunningThread.ManagedThreadId != threadId)
                            continue;

                        mList.RemoveAt(i);
                        return;
                    }
                }
            }

            internal int NumOfThreadsBusyMoreThanTheseSeconds(int seconds)
            {
                lock (mList)
                {
                    if (mList.Count == 0)
                        return 0;

                    System.DateTime now = System.DateTime.Now;
                    int count = 0;
                    foreach (ThreadAttendingMethod thread in mList)
                    {
                        // The test is strictly greater than. A method started exactly the given
                        // number of seconds ago is not counted.
                        if ((now - thread.Started).TotalSeconds > seconds)
                            count++;
                    }

                    return count;
                }
            }

            internal List<int> IdOfThreadsBusyMoreThanTheseSeconds(int seconds)
            {
                List<int> ids = new List<int>();
                lock (mList)
                {
                    if (mList.Count == 0)
                        return ids;

                    System.DateTime now = System.DateTime.Now;
                    foreach (ThreadAttendingMethod thread in mList)
                    {
                        if ((now - thread.Started).TotalSeconds > seconds)
                            ids.Add(thread.RunningThread.ManagedThreadId);
                    }
                }

                return ids;
            }

            internal ThreadAttendingMethod FindByConn(IConnectionFromClient conn)
            {
                lock (mList)
                {
                    foreach (ThreadAttendingMethod thread in mList)
                    {
                        if (thread.Work.Conn != conn)
                            continue;

                        return thread;
                    }

                    return null;
                }
            }
        }

        class WorkerThread
        {
            internal WorkerThread(
                WorkerThreadPool pool, ThreadsAttendingMethod threadsAttendingMethod)
            {
                mPool = pool;
                mThreadsAttendingMethod = threadsAttendingMethod;
                mIni = System.Environment.TickCount;
            }

            /// <summary>
            /// Each loop asks the pool for work. A null result means the pool stopped or the thread
            /// was released, and the thread ends.
            /// </summary>
            internal void Run()
            {
                try
                {
                    LogInit.InitLogForWorkerThread();

                    mLog.DebugFormat("WorkerThread.Run: Started. Took {0} ms. ThId: {1}",
                        System.Environment.TickCount - mIni, Thread.CurrentThread.ManagedThreadId);

                    while (true)
                    {
                        LogInit.InitLogForWorkerThread();

                        mLog.DebugFormat("WorkerThread.Run: Going to GetWork. ThId: {0}",
                            Thread.CurrentThread.ManagedThreadId);

                        int ini = System.Environment.TickCount;

                        WorkItem work = mPool.GetWork();

                        if (work == null)
                            return;

                        mLog.DebugFormat(
                            "WorkerThread.Run: Work retrieved. ThId: {0}. {1} ms. conn {2,4}", 
                            Thread.CurrentThread.ManagedThreadId,
                            System.Environment.TickCount - ini, work.Conn.GetConnId());

                        // The entry is added before the method runs and removed in finally, so
                        // busy-time and FindByConn queries only see methods still in progress.
                        mThreadsAttendingMethod.Add(work);
                        try
                        {
                            work.Method.Invoke();
                        }
                        catch (System.Exception e) 
                        {
                            mLog.ErrorFormat("WorkerThread.Run: {0} {1}",
                                e.GetType(), e.Message);

                            mLog.Debug(e.StackTrace);
                        }
                        finally
                        {
                            mThreadsAttendingMethod.Remove();
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }

            int mIni;
            WorkerThreadPool mPool;
            private readonly ThreadsAttendingMethod mThreadsAttendingMethod;
            private static readonly Codice.LogWrapper.ILog mLog =
                Codice.LogWrapper.LogManager.GetLogger("WorkerThread");
        }

        /// <summary>
        /// MaxThreads and MinThreads start at -1, and the constructor fills them through
        /// InitThreadRange.
        /// </summary>
        int MaxThreads = -1;
        int MinThreads = -1;

        private readonly ThreadsAttendingMethod mThreadsAttendingMethod =
            new ThreadsAttendingMethod();

        WorkerThreadPool()
        {
            InitThreadRange();
        }

        /// <summary>
        /// Also used as the monitor for the queue, mThreadsCreated and mbStopped.
        /// </summary>
        Queue<WorkItem> mEnqueuedWorkItems = new Queue<WorkItem>();
        List<System.Threading.Thread> mThreadsCreated = new List<System.Threading.Thread>();

        bool mbStopped = false;

        private static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("WorkerThreadPool");

        private static readonly Codice.LogWrapper.ILog mChannelLog =
            Codice.LogWrapper.LogManager.GetLogger("Channel");

        /// <summary>
        /// Milliseconds an idle worker waits before it may be released. 60000 ms is 60 s.
        /// </summary>
        private const int ThreadWaitTime = 60000;
        private static WorkerThreadPool mSharedPool;
        /// <summary>
        /// Changed only with Interlocked, and read under the queue lock for status and scheduling
        /// decisions.
        /// </summary>
        private int mFreeThreads;

        private static object mGlobalLock = new object();
    }
}
