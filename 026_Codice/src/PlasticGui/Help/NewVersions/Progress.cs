/*
 * Holds download progress shared between the thread copying bytes and the UI code that displays
 * them. Every access takes mLock, and CurrentProgress returns a ProgressData copy, so its four
 * fields come from one consistent moment.
 */
using System;

namespace PlasticGui.Help.NewVersions
{
    public class Progress
    {
        public struct ProgressData
        {
            public bool FinishedDownloading;
            public long Completed;
            public long Total;
            public int StartedAt;
        }

        public ProgressData CurrentProgress
        {
            get
            {
                lock (mLock)
                {
                    return new ProgressData()
                        {
                            FinishedDownloading = mFinishedDownloading,
                            Completed = mCurrent,
                            Total = mTotal,
                            StartedAt = mStartedAt
                        };
                }
            }
        }

        /// <summary>
        /// Resets the counters for a new download and records the start in Environment.TickCount
        /// milliseconds, the reference point for the remaining-time estimate.
        /// </summary>
        public void RestartProgress(long total)
        {
            lock (mLock)
            {
                mFinishedDownloading = false;
                mCurrent = 0;
                mTotal = total;
                mStartedAt = System.Environment.TickCount;
            }
        }

        /// <summary>
        /// Only sets the flag; Completed and Total are left as they were.
        /// </summary>
        public void SetFinished()
        {
            lock (mLock)
            {
                mFinishedDownloading = true;
            }
        }

        public void IncrementCurrent()
        {
            lock (mLock)
            {
                mCurrent++;
            }
        }

        public void IncrementCurrent(long increment)
        {
            lock (mLock)
            {
                mCurrent += increment;
            }
        }

        private bool mFinishedDownloading;
        private long mCurrent;
        private long mTotal;
        private int mStartedAt;
        private object mLock = new object();
    }
}
