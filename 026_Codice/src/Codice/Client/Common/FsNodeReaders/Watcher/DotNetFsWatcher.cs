/*
 * Watches a directory tree with a platform file system watcher and turns its notifications into
 * WatcherEvent objects. These are queued in a PendingWatcherEvents buffer, which the consumer
 * drains through HasPendingEvents, WaitForEvent and EndProcessEvent. Start creates the watcher
 * under a lock, then blocks until a first notification shows that events are flowing; Stop unhooks
 * the watcher and disposes it. Events under the metadata folder are dropped, except that folder's
 * own deletion or, on Mac, its re-creation. Those cases, errors, handler exceptions and bursts
 * above the configured events-per-second limit all replace the queue with a single Clean event for
 * the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using Codice.LogWrapper;
using Codice.Utils;

using DiffResultType = System.IO.WatcherChangeTypes;

namespace Codice.Client.Common.FsNodeReaders.Watcher
{
    public class DotNetFsWatcher : WatcherFsNodeReader.IFsWatcher
    {
        public DotNetFsWatcher(
            string rootPath,
            string dotPlasticFolderPath)
        {
            mRootPath = rootPath;
            mDotPlasticFolderPath = dotPlasticFolderPath;
        }

        bool WatcherFsNodeReader.IFsWatcher.HasPendingEvents()
        {
            return mEvents.HasPendingEvents();
        }

        WatcherEvent WatcherFsNodeReader.IFsWatcher.WaitForEvent()
        {
            return mEvents.WaitForEvent();
        }

        void WatcherFsNodeReader.IFsWatcher.EndProcessEvent()
        {
            mEvents.EndProcessEvent();
        }

        void WatcherFsNodeReader.IFsWatcher.Start()
        {
            lock (mWatcherLock)
            {
                // A second Start on a live watcher only re-enables raising events; it neither
                // re-subscribes the handlers nor waits again.
                if (mWatcher != null)
                {
                    if (!mWatcher.EnableRaisingEvents)
                        mWatcher.EnableRaisingEvents = true;

                    return;
                }

                // The queue is started before any handler is attached, so the first notifications
                // have somewhere to go.
                mEvents.Start();

                mWatcher = new FileSystemWatcherWrapper(mRootPath);
                mWatcher.IncludeSubdirectories = true;
                mWatcher.NotifyFilter =
                    NotifyFilters.FileName
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.LastWrite;

                mWatcher.Renamed += OnEvent;
                mWatcher.Changed += OnEvent;
                mWatcher.Deleted += OnEvent;
                mWatcher.Created += OnEvent;
                mWatcher.Error += OnError;

                mWatcher.EnableRaisingEvents = true;

                // Called while still holding mWatcherLock; the Monitor.Wait inside releases it,
                // which lets SetIsAlreadyWatching take the lock and pulse.
                EnsureWatching(mWatcherLock);
            }
        }

        void WatcherFsNodeReader.IFsWatcher.Stop()
        {
            lock (mWatcherLock)
            {
                if (mWatcher == null)
                    return;

                mWatcher.EnableRaisingEvents = false;
                // Reset so that a later Start waits again for proof that the new watcher delivers
                // events.
                mIsAlreadyWatching = false;

                mWatcher.Renamed -= OnEvent;
                mWatcher.Changed -= OnEvent;
                mWatcher.Created -= OnEvent;
                mWatcher.Deleted -= OnEvent;
                mWatcher.Error -= OnError;

                mWatcher.Dispose();
                mWatcher = null;

                mEvents.Finish();
            }
        }

        bool WatcherFsNodeReader.IFsWatcher.IsWatchLimitReached()
        {
            // This watcher reports no watch limit, so the answer is always false.
            return false;
        }

        void SetIsAlreadyWatching()
        {
            // Checked without the lock as a fast path once watching is confirmed; the field is
            // volatile so that handler threads see the update.
            if (mIsAlreadyWatching)
                return;

            lock (mWatcherLock)
            {
                mIsAlreadyWatching = true;
                Monitor.Pulse(mWatcherLock);
            }
        }

        void OnEvent(object sender, FileSystemEventArgs e)
        {
            // Runs before the metadata-folder filter below, so the beacon file that EnsureWatching
            // creates inside that folder still wakes Start, even though its event is then dropped.
            SetIsAlreadyWatching();

            // Paired with EndReadEvents in the finally block, so each call is closed even when it
            // returns early or throws.
            mEvents.StartReadEvents();

            try
            {
                mLog.DebugFormat("FsWatcher. Event path:'{0}' type:{1}",
                    e.FullPath, e.ChangeType);

                if (PathHelper.IsContainedOn(e.FullPath, mDotPlasticFolderPath))
                {
                    // Inside the metadata folder only a Created or Deleted event on the folder
                    // itself matters; anything else there, including the beacon file, is ignored.
                    if (e.ChangeType != WatcherChangeTypes.Deleted && e.ChangeType != WatcherChangeTypes.Created)
                        return;

                    if (!PathHelper.IsSamePath(e.FullPath, mDotPlasticFolderPath))
                        return;

                    if (e.ChangeType == WatcherChangeTypes.Deleted)
                    {
                        AddCleanAllEvent(mRootPath, mEvents);
                        mLog.DebugFormat("The {0} folder was deleted. Cleaning the fswatcher",
                            mDotPlasticFolderPath);
                        return;
                    }

                    if (PlatformIdentifier.IsMac())
                    {
                        // Mac doesn't fire the Renamed event when a directory is renamed
                        // https://github.com/dotnet/corefx/issues/52262
                        // Simulate it cleaning the watchers 
                        AddCleanAllEvent(mRootPath, mEvents);
                        mLog.DebugFormat("The {0} folder was re-created. Cleaning the fswatcher",
                            mDotPlasticFolderPath);
                        return;
                    }

                    return;
                }

                // The event is queued first; the rate check then decides whether to throw the
                // whole queue away.
                mEvents.AddEvent(BuildWatcherEvent(e));

                bool bIsSpeedLimitExceeded = false;
                lock (mLastSecondEvents)
                {
                    bIsSpeedLimitExceeded = IsEventsSpeedLimitExceeded(mRootPath, mLastSecondEvents);

                    if (!bIsSpeedLimitExceeded)
                        return;

                    // Clearing the window after a burst makes the next event start a fresh
                    // one-second count instead of tripping the limit again at once.
                    mLastSecondEvents.Clear();
                }

                AddCleanAllEvent(mRootPath, mEvents);

                mLog.ErrorFormat("Too many events are raised on the last second for '{0}'.",
                    mRootPath);
            }
            catch (Exception ex)
            {
                // Any failure while handling falls back to a full clean, since the queue may no
                // longer reflect what changed.
                AddCleanAllEvent(mRootPath, mEvents);
                mLog.ErrorFormat("Error handling event for '{0}'. Error:{1}",
                    e.FullPath, ex.Message);
            }
            finally
            {
                mEvents.EndReadEvents();
            }
        }

        void OnError(object sender, ErrorEventArgs e)
        {
            SetIsAlreadyWatching();

            // While not guaranteed this shouldn't ever be called one may want to
            // restart the server and resynchronize the client once this happens
            // (as we can't guarantee all relevant events have been received).
            AddCleanAllEvent(mRootPath, mEvents);
            var exception = e.GetException();

            mLog.WarnFormat("FsWatcher '{0}' - Error: {1}",
                mRootPath, exception == null ? string.Empty : exception.Message);
        }

        void EnsureWatching(object watcherLock)
        {
            string beaconFilePath = Path.Combine(mDotPlasticFolderPath, "fs_beacon");

            // Loops until an event handler confirms delivery or Stop clears the watcher, touching
            // the file system once per round.
            while (mWatcher != null && !mIsAlreadyWatching)
            {
                try
                {
                    // AFAIK it doesn't matter if we specify DeleteOnClose
                    // as we are not keeping the handle. This forces the file
                    // to be deleted almost immediately leaving no trace
                    using(File.Create(beaconFilePath,
                        /*bufferSize*/4096,
                        FileOptions.DeleteOnClose))
                    {
                    }
                }
                catch
                {
                    // The first creation will fail due to the Watch not
                    // being properly setup. We just ignore this exception
                    // expecting the next attempt.
                    // In any case, this is a best-effort syncronization mechanism.
                    // If if fails, it will just take longer to detect changes.
                }

                // If we are already watching in events then we should be able
                // to find out the result of the operations on beaconFilePath
                // and notify the watchers wanting the result
                if (Monitor.Wait(watcherLock, 100))
                    return;
            }
        }

        static WatcherEvent BuildWatcherEvent(FileSystemEventArgs e)
        {
            // Only a Renamed change type backed by RenamedEventArgs becomes a move carrying the
            // old path; every event is marked as a directory, whatever the path is.
            if (IsTypeSet(e.ChangeType, DiffResultType.Renamed) && e is RenamedEventArgs)
                return new WatcherMovedEvent()
                {
                    Path = e.FullPath,
                    bIsDirectory = true,
                    OldPath = ((RenamedEventArgs)e).OldFullPath,
                    Type = WatcherEvent.EventType.Moved,
                };

            var watcherEvent = new WatcherEvent ();
            watcherEvent.Path = e.FullPath;
            watcherEvent.bIsDirectory = true;

            // Deleted is tested before Created, and any other type, such as a plain write, becomes
            // Changed.
            if (IsTypeSet(e.ChangeType, DiffResultType.Deleted))
            {
                watcherEvent.Type = WatcherEvent.EventType.Deleted;
                return watcherEvent;
            }

            if (IsTypeSet(e.ChangeType, DiffResultType.Created))
            {
                watcherEvent.Type = WatcherEvent.EventType.Created;
                return watcherEvent;
            }

            watcherEvent.Type = WatcherEvent.EventType.Changed;
            return watcherEvent;
        }

        static bool IsTypeSet(
            WatcherChangeTypes types,
            WatcherChangeTypes type)
        {
            return (types & type) == type;
        }

        static void AddCleanAllEvent(string rootPath, PendingWatcherEvents events)
        {
            var watcherEvent = new WatcherEvent ();
            watcherEvent.Path = rootPath;
            watcherEvent.bIsDirectory = true;
            watcherEvent.Type = WatcherEvent.EventType.Clean;
            // Pending events are discarded first, so the Clean event stands alone and the consumer
            // rescans from the root.
            events.Clean();
            events.AddEvent(watcherEvent);
        }

        static bool IsEventsSpeedLimitExceeded(string rootPath, Queue<int> lastSecondEvents)
        {
            int currentTicks = Environment.TickCount;
            // Keeps a sliding one-second window of tick counts. Expired entries are dropped, the
            // current tick is added, and the remaining count is compared with the configured
            // maximum, so with a maximum of 100 the 101st event inside one second trips the limit.
            CleanTooOldEvents(currentTicks, lastSecondEvents);

            lastSecondEvents.Enqueue(currentTicks);
            mLog.DebugFormat("FsWatcher '{0}'. Speed: {1} events/s", rootPath, lastSecondEvents.Count);

            return lastSecondEvents.Count > ClientConfig.Get().GetWatcherMaxAllowedEventsPerSecond();
        }

        static void CleanTooOldEvents(int currentTicks, Queue<int> lastSecondEvents)
        {
            // With currentTicks 5000 the cutoff is 4000: an entry of 3999 is dequeued and one of
            // 4000 stays. The queue holds entries in arrival order, so the scan stops at the first
            // entry that is new enough.
            int tooOldTicks = currentTicks - TICKS_PER_SECOND;

            while (lastSecondEvents.Count > 0)
            {
                int oldestEvent = lastSecondEvents.Peek();
                if (oldestEvent >= tooOldTicks)
                    return;

                lastSecondEvents.Dequeue();
            }
        }

        const int TICKS_PER_SECOND = 1000;

        /// <summary>
        /// Volatile because the EnsureWatching loop reads it while Stop, able to take the lock
        /// during the Wait, may set it to null.
        /// </summary>
        volatile FileSystemWatcherWrapper mWatcher;

        readonly string mRootPath;
        readonly string mDotPlasticFolderPath;

        volatile bool mIsAlreadyWatching;
        readonly PendingWatcherEvents mEvents = new PendingWatcherEvents();
        /// <summary>
        /// Shared by all handler threads and guarded by locking on itself.
        /// </summary>
        readonly Queue<int> mLastSecondEvents = new Queue<int>();
        readonly object mWatcherLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");
    }
}
