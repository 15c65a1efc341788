/*
 * Tracks the progress of a long operation shared between threads, with every read and write of its
 * counters, message and cancel token taken under one lock. Workers set the total, increment the
 * done count, update the message or call CompleteWork. Readers either take a fresh ProgressInfo
 * snapshot, or keep one snapshot and refresh it with UpdateProgressInfo, which copies values only
 * when something changed and reports whether it did.
 */
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class ProgressStatus
    {
        /// <summary>
        /// Snapshot of the counters and message at the moment it was filled; only ProgressStatus
        /// can change it.
        /// </summary>
        public class ProgressInfo
        {
            public int TotalWork { get { return mTotalWork; } }
            public int WorkDone { get { return mWorkDone; } }
            public string Message { get { return mMessage; } }

            /// <summary>
            /// Returns the fraction done, for example 3 of 4 gives 0.75. A total of zero yields 0
            /// rather than a division by zero.
            /// </summary>
            public double GetRateDonePerunit()
            {
                if (mTotalWork == 0)
                    return 0.0f;

                return (double)mWorkDone / (double)mTotalWork;
            }

            internal ProgressInfo(int workDone, int totalWork, string message)
            {
                mWorkDone = workDone;
                mTotalWork = totalWork;
                mMessage = message;
            }

            internal void Update(int workDone, int totalWork, string message)
            {
                mWorkDone = workDone;
                mTotalWork = totalWork;
                mMessage = message;
            }

            int mTotalWork;
            int mWorkDone;
            string mMessage;
        }

        public void SetTotalWork(int total)
        {
            lock (mSyncLock)
            {
                mTotalWork = total;
            }
        }

        public void IncremetWorkDone()
        {
            lock (mSyncLock)
            {
                mWorkDone++;
            }
        }

        public void SetStatusMessage(string message)
        {
            lock (mSyncLock)
            {
                mMessage = message;
            }
        }

        public void IncremetWorkDoneWithMessage(string message)
        {
            lock (mSyncLock)
            {
                mWorkDone++;
                mMessage = message;
            }
        }

        /// <summary>
        /// A total of zero is raised to 1 before the done count is set equal to it, so a finished
        /// operation reports a rate of 1.0 rather than 0.
        /// </summary>
        public void CompleteWork(string message)
        {
            lock (mSyncLock)
            {
                if (mTotalWork == 0)
                {
                    mTotalWork = 1;
                }

                mWorkDone = mTotalWork;
                mMessage = message;
            }
        }

        public ProgressInfo GetProgressInfo()
        {
            lock (mSyncLock)
            {
                return new ProgressInfo(
                    mWorkDone, mTotalWork, mMessage);
            }
        }

        public bool IsProgressInfoUpToDate(ProgressInfo info)
        {
            lock (mSyncLock)
            {
                return IsUpToDate(info);
            }
        }

        /// <summary>
        /// Returns false and leaves the snapshot untouched when nothing changed, so a poller can
        /// skip redrawing.
        /// </summary>
        public bool UpdateProgressInfo(ProgressInfo info)
        {
            lock (mSyncLock)
            {
                if (IsUpToDate(info))
                    return false;

                info.Update(
                    mWorkDone, mTotalWork, mMessage);

                return true;
            }
        }

        public void Cancel()
        {
            lock (mSyncLock)
            {
                CancelToken.Cancel();
            }
        }

        public bool IsCancelled()
        {
            lock (mSyncLock)
            {
                return CancelToken.IsCancelled();
            }
        }

        /// <summary>
        /// Must be called with mSyncLock held. The message check uses string equality by value.
        /// </summary>
        bool IsUpToDate(ProgressInfo info)
        {
            if (info.WorkDone != mWorkDone)
                return false;
            if (info.Message != mMessage)
                return false;
            if (info.TotalWork != mTotalWork)
                return false;

            return true;
        }

        object mSyncLock = new object();

        int mTotalWork = 0;
        int mWorkDone = 0;
        string mMessage = string.Empty;

        public CancelToken CancelToken = new CancelToken();
    }
}
