using System;

using Codice.CM.Client.Differences;

using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.FsNodeReaders.Watcher;
using Codice.LogWrapper;

using MacFsWatcher;
using Codice.Client.Common;
using System.Threading;

namespace MacUI
{
    /// <summary>
    /// Watches a workspace through FSEvents and feeds a PendingWatcherEvents queue that
    /// WatcherFsNodeReader consumes.
    /// </summary>
    public class FsEventsWatcher : 
        WatcherFsNodeReader.IFsWatcher
    {
        //
        // NOTE: This class is loosely based on the FSEventsNet framework.
        //

        // See https://developer.apple.com/library/mac/#DOCUMENTATION/Darwin/Conceptual/FSEvents_ProgGuide/KernelQueues/KernelQueues.html
        // See https://github.com/dotnet/corefx/pull/20270/files#diff-1bfbba97a16f8476b2eb013004415c3bR71
        // See https://github.com/dotnet/corefx/blob/v2.0.3/src/Native/System.IO.FileSystem.Watcher.Native/pal_inotify.cpp#L410

        // See https://github.com/dotnet/corefx/pull/361
        // See https://github.com/dotnet/corefx/pull/20355
        // Rename: https://github.com/dotnet/corefx/pull/20270/files

        internal FsEventsWatcher(string rootPath, string ignoredDirPath, int intervalInMs)
        {
            mRootPath = rootPath;
            mIgnoredDirPath = ignoredDirPath;
            // The interval becomes the stream latency, so events may be batched over that period.
            mLatency = TimeSpan.FromMilliseconds(intervalInMs);
        }

        /// <summary>
        /// FSEvents has no per-watch limit here, so this always reports false.
        /// </summary>
        bool WatcherFsNodeReader.IFsWatcher.IsWatchLimitReached()
        {
            return false;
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
            // On Catalina or newer the whole volume from "/" is watched and events are filtered
            // down to mRootPath in OnEvent.
            string path = IsMacOsCatalinaOrNewer() ? 
                "/" : 
                mRootPath;

            lock(mSyncLock)
            {
                // Start is idempotent while running.
                if (mbIsRunning)
                    return;

                mbIsRunning = true;

                mEventStream = BuildFSEventsStream(path, mLatency);

                mEvents.Start();

                // Queuing OK, it does not block: 
                // https://github.com/mono/mono/blob/71902e4e2f3dc85d1b487df4cac31f5e0e052c34/mcs/class/corlib/System.Threading/ThreadPool.cs#L32
                ThreadPool.QueueUserWorkItem(Watch);
            }
        }

        /// <summary>
        /// Order matters: stop the stream, stop the loop so Run returns, then invalidate and
        /// dispose, and only then finish the queue so waiters wake.
        /// </summary>
        void WatcherFsNodeReader.IFsWatcher.Stop()
        {
            lock (mSyncLock)
            {
                if (!mbIsRunning)
                    return;

                mEventStream.Stop();

                if (mRunLoop != null)
                    mRunLoop.Stop();

                DestroyFSEventsStream(mEventStream);

                mEvents.Finish();

                mbIsRunning = false;
            }
        }

        void Watch(object state)
        {
            try
            {
                CFRunLoop runLoop;
                lock (mSyncLock)
                {
                    // NOTE: Possible race here, watcher Stop during thread initialization.
                    // This happens with the "Stop Mounting" worklfow for example.
                    // This case exists already in the original Watcher as well.
                    // Moving check here to let the thread try to do one of "transition" 
                    // states that are guarded by lock and Stop can not interfere in between
                    // two transitions (the thread does not know it was requested to stop)
                    if (!mbIsRunning)
                        return;

                    // The run loop must be taken on this thread, because Run drives only the
                    // current thread's loop.
                    mRunLoop = CFRunLoop.Current;
                    mEventStream.ScheduleWithRunLoop(mRunLoop);
                    mEventStream.Start();
                    runLoop = mRunLoop;
                }

                // Runs outside the lock so Stop can take it and stop this loop.
                runLoop.Run();
            } 
            catch (Exception ex) 
            {
                mLog.WarnFormat(
                    "FsEvents watch error {0}",                     
                    ex.Message);
                mLog.DebugFormat(
                    "FsEvents watch error {0}{1}{2}",                     
                    ex.StackTrace, Environment.NewLine, ex.StackTrace);

                // A full rescan is queued because events may have been missed before the failure.
                AddCleanAllEvent(mEvents);

                // Finishing event, so we can unblock any thread waiting on WaitForEvent(),
                // otherwise the caller threads will block forever!
                mEvents.Finish();

                lock (mSyncLock)
                {
                    mRunLoop = null;
                }

                ((WatcherFsNodeReader.IFsWatcher)this).Stop();
            }
        }

        void OnEvent(object sender, FSEventStreamEventsArgs args)
        {
            // Computed once per batch rather than per event.
            bool bIsMacOsCatalinaOrNewer = IsMacOsCatalinaOrNewer();

            mEvents.StartReadEvents();
            try
            {
                foreach(var fsEvent in args.Events)
                {
                    if (!IsRelevantEvent(fsEvent.Flags))
                        continue;

                    // We need the rootPath check since we will end up listening on changes outside
                    // the workspace on any mac os 10.15 and up.
                    if (bIsMacOsCatalinaOrNewer && 
                        !PathHelper.IsContainedOn(fsEvent.Path, mRootPath))
                        continue;

                    mLog.DebugFormat(
                        "FsEventsWatcher. Event Id:{0} Path:'{1}' Flags:{2}",                     
                        fsEvent.Id, fsEvent.Path, fsEvent.Flags);

                    // Dropped events or mount changes make individual paths unreliable, so the
                    // whole tree is rescanned instead.
                    if (IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.KernelDropped) ||
                        IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.UserDropped) ||
                        IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.Mount) ||
                        IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.Unmount))
                    {
                        AddCleanAllEvent(mEvents);
                        continue;
                    }

                    // Changes inside the ignored directory are skipped after the rescan checks, so
                    // drops reported there still cause a rescan.
                    if (PathHelper.IsContainedOn(fsEvent.Path, mIgnoredDirPath))
                        continue;

                    // On macOS/Catalina if the root folder is removed or renamed we get two events:
                    // an event for the folder and another event for the user folder (inside which the mount was done).
                    // Example: Events for /Users/<user_name>/scm/mount_path/ and /Users/<user_name>/
                    if (bIsMacOsCatalinaOrNewer && 
                        PathHelper.IsSamePath(fsEvent.Path, mRootPath, '/') &&
                        (IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.ItemRenamed) ||
                         IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.ItemRemoved)))
                    {
                        // Cleaning when the root path name is changed, in order to
                        // refresh all the file system.
                        AddCleanAllEvent(mEvents);
                        continue;
                    }

                    // Any relevant event that reaches this point is queued as a single-path event.
                    var watcherEvent = new WatcherEvent();
                    watcherEvent.Path = fsEvent.Path;
                    watcherEvent.bIsDirectory = IsFlagSet(fsEvent.Flags, FSEventStreamEventFlags.ItemIsDir);
                    watcherEvent.Type = GetWatchEventType(fsEvent.Flags);

                    mEvents.AddEvent(watcherEvent);
                }
            }
            finally
            {
                mEvents.EndReadEvents();
            }
        }

        /// <summary>
        /// Precedence matters because one event can carry several flags: rescan, then rename or
        /// removal, then creation, then change.
        /// </summary>
        static WatcherEvent.EventType GetWatchEventType(FSEventStreamEventFlags fsEventFlags)
        {
            if (IsFlagSet(fsEventFlags, FSEventStreamEventFlags.MustScanSubDirs))
                return WatcherEvent.EventType.Clean;

            // A rename is queued as a deletion of the reported path.
            if (IsFlagSet(fsEventFlags, FSEventStreamEventFlags.ItemRenamed))
            {
                return WatcherEvent.EventType.Deleted;
            }

            if (IsFlagSet(fsEventFlags, FSEventStreamEventFlags.ItemRemoved))
                return WatcherEvent.EventType.Deleted;

            if (IsFlagSet(fsEventFlags, FSEventStreamEventFlags.ItemCreated))
                return WatcherEvent.EventType.Created;

            if (IsFlagSet(fsEventFlags, FSEventStreamEventFlags.ItemModified) || 
                IsFlagSet(fsEventFlags, FSEventStreamEventFlags.RootChanged))
                return WatcherEvent.EventType.Changed;

            // Any other relevant flag is treated as a change.
            return WatcherEvent.EventType.Changed;
        }

        FSEventStream BuildFSEventsStream(string directory, TimeSpan interval)
        {
            var stream = new FSEventStream(
                new [] { directory },
                interval,
                Eventflags); 

            stream.Events += OnEvent;

            return stream;
        }

        /// <summary>
        /// Unsubscribes first so no callback reaches OnEvent during teardown.
        /// </summary>
        void DestroyFSEventsStream(FSEventStream eventsStream)
        {
            eventsStream.Events -= OnEvent;
            eventsStream.Invalidate();
            eventsStream.Dispose();
        }

        /// <summary>
        /// Clears queued events before adding the rescan, since a full rescan makes them redundant.
        /// </summary>
        static void AddCleanAllEvent(PendingWatcherEvents events)
        {
            WatcherEvent fsEvent = new WatcherEvent();
            fsEvent.Path = null;
            fsEvent.bIsDirectory = true;
            fsEvent.Type = WatcherEvent.EventType.Clean;

            events.Clean();
            events.AddEvent(fsEvent);
        }

        static bool IsRelevantEvent(FSEventStreamEventFlags flags)
        {
            return (flags & RELEVANT_EVENTS) != 0;
        }

        /// <summary>
        /// True only when every bit in flag is set.
        /// </summary>
        static bool IsFlagSet(FSEventStreamEventFlags flags, FSEventStreamEventFlags flag)
        {
            return (flags & flag) == flag;
        }

        /// <summary>
        /// Environment.OSVersion reports the Darwin kernel version on macOS, where 19 corresponds
        /// to 10.15.
        /// </summary>
        static bool IsMacOsCatalinaOrNewer()
        {
            // We know this is not very 'cool' but so far seems to be the only solution.
            // Catalina and up are 10.15.z and darwin code is 19 or more 
            return Environment.OSVersion.Version.Major >= 19;
        }

        readonly string mRootPath;
        readonly string mIgnoredDirPath;
        readonly TimeSpan mLatency;

        CFRunLoop mRunLoop;
        FSEventStream mEventStream;
        volatile bool mbIsRunning = false;

        // support sequential access to the stream event changes
        // (required for the mLatency and for the PendingWatcherEvents
        // data structure)
        readonly PendingWatcherEvents mEvents = new PendingWatcherEvents();
        readonly object mSyncLock = new object();

        /// <summary>
        /// FileEvents asks for per-file paths, WatchRoot reports changes to the watched root
        /// itself, and NoDefer delivers the first event right away instead of waiting out the
        /// latency.
        /// </summary>
        const FSEventStreamCreateFlags Eventflags = 
            FSEventStreamCreateFlags.NoDefer | 
            FSEventStreamCreateFlags.WatchRoot | 
            FSEventStreamCreateFlags.FileEvents;

        /// <summary>
        /// Events with none of these flags, such as pure metadata changes, are ignored.
        /// </summary>
        const FSEventStreamEventFlags RELEVANT_EVENTS = 
            FSEventStreamEventFlags.MustScanSubDirs |
            FSEventStreamEventFlags.UserDropped | 
            FSEventStreamEventFlags.KernelDropped | 
            FSEventStreamEventFlags.RootChanged | 
            FSEventStreamEventFlags.Mount | 
            FSEventStreamEventFlags.Unmount | 
            FSEventStreamEventFlags.ItemCreated | 
            FSEventStreamEventFlags.ItemRemoved | 
            FSEventStreamEventFlags.ItemRenamed | 
            FSEventStreamEventFlags.ItemModified;

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");
    }
}
