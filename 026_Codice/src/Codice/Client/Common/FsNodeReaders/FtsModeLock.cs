namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// Readers-writer lock for fts: many child listings may run together, but a whole-tree walk
    /// runs alone.
    /// </summary>
    internal class FtsModeLock
    {
        /// <summary>
        /// Tries to acquire shared access to read a node children using fts.
        /// </summary>
        /// <returns>True if the lock is acquired. False if fts is running in exclusive mode.</returns>
        internal bool TryAcquireReadChildrenLock()
        {
            lock (mSyncLock)
            {
                // Shared readers never wait; they give up while a tree walk runs or is queued, so
                // queued walks are not starved.
                if (mbIsExclusiveReaderRunning || mWaitingExclusiveReaders > 0)
                     return false;

                mSharedReaders++;
            }

            return true;
        }

        /// <summary>
        /// Acquires exclusive access to read whole tree structures using fts.
        /// </summary>
        /// <remarks>
        /// Thread will wait until no one is reading and will block other consumers in the meantime.
        /// </remarks>
        internal void AcquireReadTreeLock()
        {
            lock (mSyncLock)
            {
                // Loops because a pulse wakes only one waiter, and the state may have changed
                // again before it runs.
                while (mSharedReaders > 0 || mbIsExclusiveReaderRunning)
                {
                    // The waiting count makes new shared readers back off while this walk is
                    // queued.
                    mWaitingExclusiveReaders++;
                    System.Threading.Monitor.Wait(mSyncLock);
                    mWaitingExclusiveReaders--;
                }

                mbIsExclusiveReaderRunning = true;
            }
        }

        internal void ReleaseReadChildrenLock()
        {
            lock (mSyncLock)
            {
                mSharedReaders--;
                // Pulse wakes a single waiter, which may be a queued tree walk.
                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        internal void ReleaseReadTreeLock()
        {
            lock (mSyncLock)
            {
                mbIsExclusiveReaderRunning = false;
                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        readonly object mSyncLock = new object();
        int mSharedReaders = 0;
        int mWaitingExclusiveReaders = 0;
        bool mbIsExclusiveReaderRunning = false;
    }
}
