using System.Collections.Generic;
using System.Threading;

namespace Codice.Client.Common.FsNodeReaders.Watcher
{
    /// <summary>
    /// The queue between a watcher's event callbacks and the thread that processes the events.
    /// Events count as pending while they are queued, while a callback is still reading them
    /// (StartReadEvents .. EndReadEvents) and while the last one taken is being processed
    /// (WaitForEvent .. EndProcessEvent).
    /// </summary>
    public class PendingWatcherEvents
    {
        public void Start()
        {
            lock (mLock)
            {
                mEvents.Clear();
                mbFinished = false;
            }
        }

        /// <summary>
        /// Wakes up the waiting thread, which then gets null from WaitForEvent.
        /// </summary>
        public void Finish()
        {
            lock (mLock)
            {
                mbFinished = true;
                Monitor.PulseAll(mLock);
            }
        }

        public void StartReadEvents()
        {
            lock (mLock)
            {
                mReadingCount++;
            }
        }

        public void EndReadEvents()
        {
            lock (mLock)
            {
                mReadingCount--;
            }
        }

        public void AddEvent(WatcherEvent evt)
        {
            lock (mLock)
            {
                if (mbFinished)
                    return;

                mEvents.Enqueue(evt);
                Monitor.PulseAll(mLock);
            }
        }

        /// <summary>
        /// Drops the queued events, as a full clean makes them redundant.
        /// </summary>
        public void Clean()
        {
            lock (mLock)
            {
                mEvents.Clear();
            }
        }

        public bool HasPendingEvents()
        {
            lock (mLock)
            {
                return mEvents.Count > 0 || mReadingCount > 0 || mbProcessingEvent;
            }
        }

        /// <summary>
        /// Blocks until an event arrives; returns null once Finish was called.
        /// </summary>
        public WatcherEvent WaitForEvent()
        {
            lock (mLock)
            {
                while (mEvents.Count == 0 && !mbFinished)
                    Monitor.Wait(mLock);

                if (mbFinished)
                    return null;

                mbProcessingEvent = true;
                return mEvents.Dequeue();
            }
        }

        public void EndProcessEvent()
        {
            lock (mLock)
            {
                mbProcessingEvent = false;
            }
        }

        readonly Queue<WatcherEvent> mEvents = new Queue<WatcherEvent>();
        readonly object mLock = new object();
        int mReadingCount;
        bool mbProcessingEvent;
        bool mbFinished;
    }
}
