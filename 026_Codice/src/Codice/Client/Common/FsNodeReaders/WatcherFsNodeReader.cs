/*
 * Serves directory listings under a root path from a cache that a background monitor thread keeps
 * valid by applying file-system watcher events, and falls back to the default reader whenever the
 * cache cannot be trusted. A state machine guarded by mSyncLock (Stopped, Starting, Started,
 * Stopping, NotAvailable, CancelStart) coordinates callers with that thread. StartWatching only
 * moves Stopped to Starting and spawns the thread, which runs StartMonitor, then the ProcessEvents
 * loop, then StopMonitor. Each event can record the time of the last relevant change and evicts
 * cached listings for the parent, the subtree or both ends of a move. HasBeenChangesSince answers
 * from that timestamp and from the watcher's pending events.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common.FsNodeReaders.Watcher;
using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders
{
    public class WatcherFsNodeReader :
        ITestingWatcherFsReader, IWatcherFsReader, FsReader.IFsNodeReader
    {
        /// <summary>
        /// When true, StartWatching does nothing, so the state stays Stopped, every listing under
        /// the root comes from the default reader, and the testing Start throws.
        /// </summary>
        public static bool IsUnitTesting { get; set; }

        public WatcherFsNodeReader(
            string rootPath,
            FsReader.IFsNodeReader defaultReader,
            IFsWatcher watcher,
            IIsRelevantNewChange isRelevantChange)
        {
            mRootPath = rootPath;
            mFsReader = defaultReader;
            mFsWatcher = watcher;
            mIsRelevantChange = isRelevantChange;

            // The cache fills its misses through the same default reader used for fallbacks, so
            // both paths return the same kind of listing.
            mCache = new WatcherFsNodesCache(rootPath, defaultReader);
        }

        /// <summary>
        /// Null or empty input returns null, and paths outside the root go straight to the default
        /// reader. A call that finds the watcher not Started kicks off the start but is still
        /// answered by the default reader, because no events are being applied to the cache yet.
        /// </summary>
        List<FsNode> FsReader.IFsNodeReader.GetDirectoryChildren(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return null;

            if (!PathHelper.IsContainedOn(directory, mRootPath))
                return mFsReader.GetDirectoryChildren(directory);

            bool bStartedBeforeThisCall;

            // Checking the state and starting under one lock makes the Stopped-to-Starting
            // transition atomic, so concurrent callers cannot spawn two monitor threads.
            lock (mSyncLock)
            {
                bStartedBeforeThisCall = mState == WatcherStatus.Started;

                if (!bStartedBeforeThisCall)
                    StartWatching();
            }

            // The watcher mark of a directory (created, deleted, moved...) can be propagated
            // to the parent directory AND to some subdirectories. The watcher couldn't guarantee
            // the event order, so sometimes there are some problems, for example an entry cleaned in the cache
            // after a GetDirectoryChildren that hits with a Getdirectorychildrenex.

            // In order to solve it, this new version is to avoid using the cached
            // entries if the watcher has any pending event to process.

            if (!bStartedBeforeThisCall)
                return mFsReader.GetDirectoryChildren(directory);

            // Pending events mean the cache may still hold entries those events will evict, so
            // reading disk avoids serving a stale listing.
            if (mFsWatcher.HasPendingEvents())
                return mFsReader.GetDirectoryChildren(directory);

            IList<FsNode> cachedEntries = mCache.GetCachedDirectoryChildren(directory);

            // Null here means the default reader returned null on a cache miss; nothing was cached
            // for it.
            if (cachedEntries == null)
                return null;

            // A copy is returned so callers can modify the list without altering the cached entry.
            return new List<FsNode>(cachedEntries);
        }

        void IWatcherFsReader.Close()
        {
            // Runs on the caller's thread. If the monitor is still Starting, this only marks
            // CancelStart, and the monitor thread completes the stop itself.
            StopMonitor();
        }

        bool IWatcherFsReader.IsWatchLimitReached()
        {
            return mFsWatcher.IsWatchLimitReached();
        }

        /// <summary>
        /// While Started, this returns true if the last relevant event is at or after utcDate or
        /// events are still queued. For example, utcDate 10:00:00 and last event 10:00:05 gives
        /// true. Otherwise it starts watching and returns true, since no running watcher can rule
        /// changes out.
        /// </summary>
        bool IWatcherFsReader.HasBeenChangesSince(DateTime utcDate)
        {
            lock (mSyncLock)
            {
                if (mState == WatcherStatus.Started)
                    return mLastRelevantEventUtc >= utcDate ||
                        mFsWatcher.HasPendingEvents();

                StartWatching();

                return true;
            }
        }

        void IWatcherFsReader.StartWatching()
        {
            lock (mSyncLock)
            {
                StartWatching();
            }
        }

        /// <summary>
        /// Polls every 100 ms while the state is Starting. It returns once Started and throws on
        /// any other state, such as NotAvailable after a failed start.
        /// </summary>
        void ITestingWatcherFsReader.Start()
        {
            StartWatching();

            while (true)
            {
                Thread.Sleep(100);
                lock (mSyncLock)
                {
                    if (mState == WatcherStatus.Starting)
                        continue;

                    if (mState == WatcherStatus.Started)
                        return;
                }

                throw new Exception(string.Format(
                    "Watcher '{0}' cannot be started. Status: {1}",
                    mRootPath, mState));
            }
        }

        /// <summary>
        /// Returns after DEFAULT_WAIT_TIMEOUT seconds, as soon as the watcher is neither Starting
        /// nor Started, or once 500 ms have passed since the later of the call time and the last
        /// relevant event with no events pending.
        /// </summary>
        void ITestingWatcherFsReader.WaitForPendingEvents()
        {
            DateTime originalDateUtc = DateTime.UtcNow;

            while (true)
            {
                if ((DateTime.UtcNow - originalDateUtc).TotalSeconds > DEFAULT_WAIT_TIMEOUT)
                    return;

                Thread.Sleep(100);

                DateTime lastEventDateUtc;

                lock (mSyncLock)
                {
                    if (mState == WatcherStatus.Starting)
                        continue;

                    if (mState != WatcherStatus.Started)
                        return;

                    lastEventDateUtc = mLastRelevantEventUtc;
                }

                // The call time is used as a floor so a quiet window of at least 500 ms is always
                // observed. For example, a call at t0 with the last event at t0+200 ms returns no
                // earlier than t0+700 ms.
                DateTime stableDateUtc = lastEventDateUtc < originalDateUtc ?
                    originalDateUtc : lastEventDateUtc;

                if ((DateTime.UtcNow - stableDateUtc).TotalMilliseconds < 500)
                    continue;

                if (mFsWatcher.HasPendingEvents())
                    continue;

                return;
            }
        }

        /// <summary>
        /// Callers hold mSyncLock, except the testing Start. Only Stopped can transition, and
        /// nothing leaves NotAvailable, so once the watcher is NotAvailable it never restarts and
        /// all reads fall back to disk.
        /// </summary>
        void StartWatching()
        {
            if (IsUnitTesting)
                return;

            if (mState != WatcherStatus.Stopped)
                return;

            mState = WatcherStatus.Starting;
            mWatcherMonitorThread = new Thread(WatcherMonitor);
            // A background thread does not keep the process alive.
            mWatcherMonitorThread.IsBackground = true;
            mWatcherMonitorThread.Name = "Watcher Monitor thread";
            mWatcherMonitorThread.Start();
        }

        /// <summary>
        /// StopMonitor runs whether the loop ended on a state change or on a null event. If
        /// StartMonitor failed, the state is NotAvailable, so ProcessEvents and StopMonitor both
        /// return at once.
        /// </summary>
        void WatcherMonitor()
        {
            try
            {
                StartMonitor();

                ProcessEvents();

                StopMonitor();
            }
            finally
            {
                mWatcherMonitorThread = null;
            }
        }

        /// <summary>
        /// The state is checked before each wait, so a Stopping set by ProcessEvent or StopMonitor
        /// ends the loop. EndProcessEvent is called after every WaitForEvent, including a null or
        /// failing one.
        /// </summary>
        void ProcessEvents()
        {
            while (true)
            {
                lock (mSyncLock)
                {
                    if (mState != WatcherStatus.Started)
                        return;
                }

                try
                {
                    WatcherEvent evt = mFsWatcher.WaitForEvent();

                    if (evt == null)
                        return;

                    ProcessEvent(evt);
                }
                finally
                {
                    mFsWatcher.EndProcessEvent();
                }
            }
        }

        /// <summary>
        /// Relevant paths update the change timestamp before any cache work. Root events clear the
        /// whole cache, and a root Deleted or Clean also stops the monitor so a later read restarts
        /// it. Other events are skipped when the cache is empty; otherwise the parent listing is
        /// evicted, deleted directories lose their subtree, and moves also evict the old parent and
        /// rekey a moved directory's subtree.
        /// </summary>
        void ProcessEvent(WatcherEvent evt)
        {
            mLog.DebugFormat(
                "Watcher '{0}' - Processing change {1} for {2}",
                mRootPath, evt.Type, evt.Path);

            try
            {
                if (mIsRelevantChange.Check(evt.Path))
                {
                    lock (mSyncLock)
                    {
                        mLastRelevantEventUtc = DateTime.UtcNow;
                    }
                }

                if (IsRootEvent(evt, mRootPath))
                {
                    // A Changed event on the root leaves existing child listings alone.
                    if (evt.Type == WatcherEvent.EventType.Changed)
                        return;

                    // Renaming the root directory crashed the switch process.
                    // Clean cache anytime that the root directory is created or removed.
                    // Removing the stopping state from changed event because, in some cases,
                    // the watch is not really removed or the event is not raised.

                    mCache.Clear();

                    if (evt.Type != WatcherEvent.EventType.Deleted &&
                        evt.Type != WatcherEvent.EventType.Clean)
                        return;

                    // Stopping ends ProcessEvents, and StopMonitor then brings the state to
                    // Stopped, so the next read can start a fresh watcher.
                    lock (mSyncLock)
                    {
                        mState = WatcherStatus.Stopping;
                    }

                    return;
                }

                // With nothing cached, there is nothing to evict.
                if (mCache.IsEmpty())
                    return;

                // Any event on an entry changes its parent's listing, whatever the event type.
                mCache.CleanParentDirectoryContent(evt.Path);

                if (evt.Type == WatcherEvent.EventType.Deleted ||
                    evt.Type == WatcherEvent.EventType.Clean)
                {
                    if (!evt.bIsDirectory)
                        return;

                    mCache.CleanContentUnderPath(evt.Path);
                    return;
                }

                if (evt.Type != WatcherEvent.EventType.Moved)
                    return;

                // For a move of root/a/x to root/b/x, the listings for /b and /a are evicted. If x
                // is a directory, the keys /a/x and /a/x/... are rekeyed under /b/x.
                var movedEvent = (WatcherMovedEvent)evt;

                mCache.CleanParentDirectoryContent(movedEvent.OldPath);

                if (!evt.bIsDirectory)
                    return;

                mCache.UpdateContentUnderMovedPath(movedEvent.OldPath, movedEvent.Path);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat(
                    "Watcher '{0}' - The event {1} for {2} cannot be processed. Error: {3}{4}{5}",
                    mRootPath, evt.Type, evt.Path, ex.Message, Environment.NewLine, ex.StackTrace);

                // Clearing everything on failure sends later reads to disk instead of risking a
                // partly updated cache.
                mCache.Clear();
            }
        }

        /// <summary>
        /// A CancelStart requested by StopMonitor becomes Stopping, so the loop is skipped and
        /// StopMonitor finishes the stop. After mFsWatcher.Start the state is checked again,
        /// because another thread may have changed it meanwhile; anything but Starting or
        /// NotAvailable becomes Stopping. A failure marks the watcher NotAvailable.
        /// </summary>
        void StartMonitor()
        {
            lock (mSyncLock)
            {
                if (mState == WatcherStatus.NotAvailable ||
                    mState == WatcherStatus.Stopped)
                    return;

                if (mState == WatcherStatus.CancelStart)
                {
                    mState = WatcherStatus.Stopping;
                    return;
                }
            }

            try
            {
                mIsRelevantChange.Enable();
                mFsWatcher.Start();

                lock (mSyncLock)
                {
                    if (mState == WatcherStatus.NotAvailable)
                        return;

                    if (mState != WatcherStatus.Starting)
                    {
                        mState = WatcherStatus.Stopping;
                        return;
                    }

                    // Stamping the start time makes HasBeenChangesSince report true for any
                    // earlier date, covering changes made before watching began. Clearing the
                    // cache keeps only listings read while events are applied.
                    mLastRelevantEventUtc = DateTime.UtcNow;
                    mCache.Clear();
                    mState = WatcherStatus.Started;
                }

                mLog.DebugFormat("Watcher '{0}' started", mRootPath);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Watcher '{0}' cannot be started. Disabled. Error: {1}",
                    mRootPath, ex.Message);

                mLog.DebugFormat("Watcher '{0}' cannot be started. Error: {1}{2}{3}",
                    mRootPath, ex.Message, Environment.NewLine, ex.StackTrace);

                lock (mSyncLock)
                {
                    mState = WatcherStatus.NotAvailable;
                }
            }
        }

        /// <summary>
        /// Stops the watching process.
        /// </summary>
        void StopMonitor()
        {
            // The cache is emptied in every state before anything else.
            lock (mSyncLock)
            {
                mCache.Clear();

                if (mState == WatcherStatus.NotAvailable ||
                    mState == WatcherStatus.Stopped)
                    return;

                // If the status is Stopping, continue because the monitor thread has been aborted,
                // but the thread was in an unmanaged environment calling WatchForChanges or GetChangeNotificationResult.

                if (mState == WatcherStatus.Starting)
                {
                    // The monitor thread sees this in StartMonitor and turns it into Stopping,
                    // then stops the watcher itself.
                    mState = WatcherStatus.CancelStart;
                    return;
                }

                mState = WatcherStatus.Stopping;
            }

            try
            {
                mIsRelevantChange.Disable();
                mFsWatcher.Stop();

                bool bIsWatchLimitReached = mFsWatcher.IsWatchLimitReached();

                lock (mSyncLock)
                {
                    // Cleared again because GetDirectoryChildren reads the cache outside mSyncLock
                    // and may have cached a listing after the first clear.
                    mCache.Clear();

                    if (mState == WatcherStatus.NotAvailable)
                        return;

                    if (bIsWatchLimitReached)
                    {
                        // Hitting the watch limit makes the reader permanently NotAvailable, since
                        // StartWatching never leaves that state.
                        mState = WatcherStatus.NotAvailable;
                        return;
                    }

                    mState = WatcherStatus.Stopped;
                }

                mLog.DebugFormat("Watcher '{0}' stopped", mRootPath);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Watcher '{0}' cannot be stopped. Disabled. Error: {1}",
                    mRootPath, ex.Message);

                mLog.DebugFormat("Watcher '{0}' cannot be stopped. Error: {1}{2}{3}",
                    mRootPath, ex.Message, Environment.NewLine, ex.StackTrace);

                lock (mSyncLock)
                {
                    mState = WatcherStatus.NotAvailable;
                }
            }
        }

        /// <summary>
        /// A null path counts as a root event, so it clears the whole cache, and also stops the
        /// monitor when the event is Deleted or Clean.
        /// </summary>
        static bool IsRootEvent(WatcherEvent evt, string rootPath)
        {
            if (evt.Path == null)
                return true;

            return evt.bIsDirectory && PathHelper.IsSamePath(evt.Path, rootPath);
        }

        readonly object mSyncLock = new object();

        volatile WatcherStatus mState = WatcherStatus.Stopped;
        volatile Thread mWatcherMonitorThread;
        /// <summary>
        /// Starts at construction time; StartMonitor resets it when watching begins.
        /// </summary>
        DateTime mLastRelevantEventUtc = DateTime.UtcNow;

        enum WatcherStatus
        {
            Starting,
            Started,
            Stopping,
            Stopped,
            NotAvailable,
            CancelStart
        }

        readonly string mRootPath;
        readonly FsReader.IFsNodeReader mFsReader;
        readonly IFsWatcher mFsWatcher;
        readonly IIsRelevantNewChange mIsRelevantChange;

        readonly WatcherFsNodesCache mCache;

        /// <summary>
        /// In seconds; only WaitForPendingEvents uses it.
        /// </summary>
        const int DEFAULT_WAIT_TIMEOUT = 60;

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");

        /// <summary>
        /// As used here, WaitForEvent returning null ends the event loop, EndProcessEvent follows
        /// every WaitForEvent, HasPendingEvents is queried from reader threads, and
        /// IsWatchLimitReached is read after Stop to decide whether the reader is disabled.
        /// </summary>
        public interface IFsWatcher
        {
            bool HasPendingEvents();
            WatcherEvent WaitForEvent();
            void EndProcessEvent();

            void Start();
            void Stop();

            bool IsWatchLimitReached();
        }
    }
}
