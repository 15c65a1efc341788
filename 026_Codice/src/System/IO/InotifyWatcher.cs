/*
 * Watches a directory tree on Linux through one inotify descriptor and turns kernel records into
 * WatcherEvent objects. These are queued in a PendingWatcherEvents for a consumer that calls
 * WaitForEvent and EndProcessEvent. Start registers a watch on the root and on each directory
 * under it. A background thread then reads the descriptor and passes each record through
 * ProcessEvents and ProcessEvent, which map masks to Changed, Created, Deleted and Moved events. A
 * MovedFrom waits in the candidates store for a MovedTo with the same cookie, and a timer reports
 * those left unmatched for 500 ms as Deleted. Stop, a root move, a root delete or a read failure
 * unregisters the watches, closes the descriptor and finishes the queue; shared state is guarded
 * by mSyncLock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.FsNodeReaders.Inotify;
using Codice.Client.Common.FsNodeReaders.Watcher;
using static Codice.Client.Common.FsNodeReaders.WatcherFsNodeReader;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace System.IO
{
    /// <summary>
    /// Instances come from Build, and Start and Stop may alternate, since StartDispatching reopens
    /// the descriptor that StopDispatching closes.
    /// </summary>
    internal class InotifyWatcher : Codice.Client.Common.FsNodeReaders.WatcherFsNodeReader.IFsWatcher
    {
        /// <summary>
        /// Error code that AddDirectoryWatch treats as the per-user watch limit and that
        /// IsWatchLimitException looks for before setting mbIsWatchLimitReached.
        /// </summary>
        internal const int WATCHERS_LIMIT_ERROR_CODE = 4;

        /// <summary>
        /// Mask for every directory watch: the interesting events plus OnlyDir and DontFollow,
        /// which only govern how the watched path itself is resolved when the watch is added.
        /// </summary>
        private const InotifyMask DIRECTORY_WATCH_MASK =
                InotifyMask.Modify | InotifyMask.Attrib |
                InotifyMask.MovedFrom | InotifyMask.MovedTo | InotifyMask.Create |
                InotifyMask.Delete | InotifyMask.DeleteSelf |
                InotifyMask.MoveSelf | InotifyMask.OnlyDir | InotifyMask.DontFollow;

        /// <summary>
        /// ProcessEvent drops any record whose mask shares no bit with this set; Overflow is
        /// checked earlier in ProcessEvents, and Directory only qualifies the other bits.
        /// </summary>
        private const InotifyMask INTERESTING_EVENTS =
            InotifyMask.Modify | InotifyMask.Attrib |
            InotifyMask.MovedFrom | InotifyMask.MovedTo | InotifyMask.Create |
            InotifyMask.Delete | InotifyMask.DeleteSelf | InotifyMask.MoveSelf;

        /// <summary>
        /// Watch on mFullPath, assigned once StartMonitoringDirectory returns and cleared on stop;
        /// root detection compares descriptors against it.
        /// </summary>
        private volatile InotifyWatch mRootWatch;
        private volatile IntPtr mFD;
        /// <summary>
        /// Current reader thread; an EventsMonitor loop whose thread differs from this one exits.
        /// </summary>
        private volatile Thread mThread;
        private volatile Timer mMvCandidateCleanerTimer;
        /// <summary>
        /// True while the cleaner timer has a period set, so EventsMonitor arms it only once and
        /// the callback disarms it when the store empties.
        /// </summary>
        private volatile bool mbIsMvCandidateCleanerTimerRunnig;
        private volatile bool mbIsWatchLimitReached;

        private readonly object mSyncLock = new object();
        /// <summary>
        /// Starts true so that the first StartDispatching passes its early-return check.
        /// </summary>
        private volatile bool mbIsStopped = true;
        private readonly InotifyWatcher_WatchesCache mWatches = new InotifyWatcher_WatchesCache();
        private readonly InotifyWatcher_MovedFromCandidates mMvCandidates = new InotifyWatcher_MovedFromCandidates();
        private readonly PendingWatcherEvents mEvents = new PendingWatcherEvents();

        private readonly string mFullPath;
        private readonly string mIgnoredDirPath;

        #region DllImports

        [DllImport("libc", EntryPoint = "close")]
        internal static extern int Close(IntPtr fd);

        [DllImport("libc", EntryPoint = "read")]
        static extern int ReadFromFD(IntPtr fd, byte[] buffer, IntPtr length);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern IntPtr GetInotifyInstance();

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern int AddWatch(IntPtr fd, string name, InotifyMask mask);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern IntPtr RemoveWatch(IntPtr fd, int wd);

        #endregion

        /// <summary>
        /// Private; instances come from Build, which supplies an already opened descriptor.
        /// </summary>
        InotifyWatcher(IntPtr fd, string fullPath, string ignoredDirPath)
        {
            mFD = fd;
            mFullPath = fullPath;
            mIgnoredDirPath = ignoredDirPath;
        }

        #region public static methods

        /// <summary>
        /// Probes once per process under a static lock and returns the cached answer afterwards,
        /// even if availability later changes.
        /// </summary>
        public static bool IsInotifyAvailable()
        {
            lock (mIsAvailableLock)
            {
                if (mbIsAvailableInitialized)
                    return mbIsAvailable;

                mbIsAvailable = CheckIsAvailable();
                mbIsAvailableInitialized = true;
                return mbIsAvailable;
            }
        }

        public static InotifyWatcher Build(string fullPath, string ignoredDirPath)
        {
            IntPtr fd = GetInotifyInstance();
            // -1 from the internal call means no instance could be opened.
            if ((long)fd == -1)
                throw new NotSupportedException("Inotify is not available.");

            return new InotifyWatcher(fd, fullPath, ignoredDirPath);
        }
        #endregion

        #region IFsWatcher implementation
        bool IFsWatcher.HasPendingEvents()
        {
            // MovedFrom candidates count as pending because they can still produce events later.
            if (mEvents.HasPendingEvents())
                return true;

            lock (mSyncLock)
            {
                return !mMvCandidates.IsEmpty();
            }
        }

        WatcherEvent IFsWatcher.WaitForEvent()
        {
            return mEvents.WaitForEvent();
        }

        void IFsWatcher.EndProcessEvent()
        {
            mEvents.EndProcessEvent();
        }

        void IFsWatcher.Start()
        {
            StartDispatching();
        }

        void IFsWatcher.Stop()
        {
            StopDispatching();
        }

        bool IFsWatcher.IsWatchLimitReached()
        {
            lock (mSyncLock)
            {
                return mbIsWatchLimitReached;
            }
        }
        #endregion

        #region private/internal methods
        void StartDispatching()
        {
            lock (mSyncLock)
            {
                // Already running: a second Start does nothing.
                if (!mbIsStopped)
                    return;

                // A previous StopDispatching left the descriptor closed at -1, so a restart opens
                // a new one.
                if ((long)mFD == -1)
                    mFD = GetInotifyInstance();

                // Each run gets its own reader thread. A thread left over from an earlier run
                // ends once it sees that it is no longer the current one.
                mThread = new Thread(EventsMonitor);
                mThread.IsBackground = true;
                // The thread starts while mSyncLock is held, and its first IsStopped call waits
                // for that lock, so it sees mbIsStopped already false.
                mThread.Start();

                // Created disarmed; EventsMonitor sets its due time and period once MovedFrom
                // candidates exist.
                if (mMvCandidateCleanerTimer == null)
                    mMvCandidateCleanerTimer = new Timer(ProcessOutOfDateMovedFromEvents);

                // Must be false before any watch is added, because RegisterWatch returns null
                // while stopped.
                mbIsStopped = false;
                mEvents.Start();
            }

            // The tree is registered outside mSyncLock, so the reader thread can already handle
            // records from early watches; until mRootWatch is assigned, no event counts as being
            // on the root.
            try
            {
                InotifyWatch watch = StartMonitoringDirectory(mFullPath);

                lock (mSyncLock)
                {
                    mRootWatch = watch;
                }
            }
            catch (Exception ex)
            {
                // On failure, a watch-limit error is recorded for IsWatchLimitReached, the partial
                // setup is torn down, and the exception still reaches the caller.
                if (IsWatchLimitException(ex))
                {
                    lock (mSyncLock)
                    {
                        mbIsWatchLimitReached = true;
                    }
                }

                StopDispatching();
                throw;
            }
        }

        void StopDispatching()
        {
            IList<InotifyWatch> watches;

            lock (mSyncLock)
            {
                // Only the first caller tears down; StopDispatching is reached from Stop, from
                // StartDispatching's failure path and from the reader thread.
                if (mbIsStopped)
                    return;

                mbIsStopped = true;
            }

            // Watches are removed while mFD is still open; UnregisterWatch only skips the native
            // call once mFD is -1.
            watches = mWatches.GetAllWatches ();

            try
            {
                foreach (InotifyWatch watch in watches)
                    UnregisterWatch(watch);
            }
            catch
            {
                // If any removal throws, the remaining cache entries are dropped without native
                // removal; closing the descriptor below releases the kernel watches.
                mWatches.Clear ();
            }

            mMvCandidates.Clear();

            lock (mSyncLock)
            {
                // The descriptor is closed under mSyncLock, the same lock RegisterWatch and
                // UnregisterWatch hold around their native calls.
                IntPtr fd = mFD;
                mFD = (IntPtr)(-1);
                Close(fd);

                mRootWatch = null;
                // Clearing the flag under the lock makes a late timer callback return before it
                // touches the disposed timer.
                mbIsMvCandidateCleanerTimerRunnig = false;
                mMvCandidateCleanerTimer.Dispose();
                mMvCandidateCleanerTimer = null;
                mEvents.Finish();
            }
        }

        InotifyWatch StartMonitoringDirectory(string directory)
        {
            // Lists the directories first, then registers the given one and each listed one except
            // itself. A path under mIgnoredDirPath or a stopped watcher yields null, and a failing
            // registration throws to the caller.
            List<string> directoriesUnderPath = LinuxFsNodeReader.FindDirectoriesUnderPath(directory);

            InotifyWatch watch = RegisterWatch(directory);

            foreach (string dir in directoriesUnderPath)
            {
                if (dir == directory)
                    continue;

                RegisterWatch(dir);
            }

            return watch;
        }

        void EventsMonitor()
        {
            try
            {
                byte[] buffer = new byte[4096];

                // Two exit conditions: the watcher was stopped, or a newer thread replaced this
                // one in mThread.
                while (!IsStopped() && mThread == Thread.CurrentThread)
                {
                    int bytesRead = ReadFromFD(mFD, buffer, (IntPtr)buffer.Length);

                    // Checked again after the read, since a newer thread may have taken over while
                    // this one waited.
                    if (mThread != Thread.CurrentThread)
                        break;

                    // A failed read, such as an interrupted call, is retried. The loop only ends
                    // when IsStopped is true or a newer reader thread has replaced this one.
                    if (bytesRead == -1)
                        continue;

                    ProcessEvents(buffer, bytesRead);
                    // After each batch, the cleaner timer gets a 500 ms due time and period if
                    // MovedFrom candidates are waiting and it is not already running.
                    lock (mSyncLock)
                    {
                        if (mbIsMvCandidateCleanerTimerRunnig)
                            continue;

                        if (mMvCandidateCleanerTimer == null)
                            continue;

                        if (mMvCandidates.IsEmpty())
                            continue;

                        mMvCandidateCleanerTimer.Change(InotifyWatcher_MovedFromCandidates.OUT_OF_DATE_TICKS,
                            InotifyWatcher_MovedFromCandidates.OUT_OF_DATE_TICKS);
                        mbIsMvCandidateCleanerTimerRunnig = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the overflow thrown by ProcessEvents, queues a Clean
                // event for the root before the watcher stops.
                GenerateCleanAllEvent();

                if (IsWatchLimitException(ex))
                {
                    lock (mSyncLock)
                    {
                        mbIsWatchLimitReached = true;
                    }
                }

                StopDispatching();
                mLog.WarnFormat("Inotify monitor error {0}", ex.Message);
                mLog.DebugFormat("Inotify monitor error {0}{1}{2}", ex.StackTrace, System.Environment.NewLine, ex.StackTrace);
            }
            finally
            {
                // Clears mThread only if it still names this thread, so a newer reader's reference
                // is kept.
                lock (mSyncLock)
                {
                    if (mThread == Thread.CurrentThread)
                        mThread = null;
                }
            }
        }

        bool IsStopped()
        {
            lock (mSyncLock)
            {
                return mbIsStopped;
            }
        }

        /// <summary>
        /// Timer callback that reports MovedFrom records with no MovedTo within OUT_OF_DATE_TICKS
        /// as Deleted. Example: a MovedFrom stored at tick 1000 and checked when the timer fires at
        /// 1500 is 500 old, so it becomes a Deleted event.
        /// </summary>
        void ProcessOutOfDateMovedFromEvents(object state)
        {
            IList<InotifyEvent> outOfDateMovedFrom = mMvCandidates.GetOutOfDateMovedFrom();

            if (outOfDateMovedFrom == null)
                return;

            foreach (InotifyEvent mvFrom in outOfDateMovedFrom)
            {
                InotifyWatch watch;
                // The source directory's watch may already be gone, and then no path can be built.
                if (!mWatches.TryGetWatch(mvFrom.WatchDescriptor, out watch))
                {
                    mLog.InfoFormat("InotifyWatcher. Watch not found for movedFrom event {0} (name {1}). Event discarded.",
                        mvFrom.WatchDescriptor, mvFrom.Name);
                    continue;
                }

                string path = mvFrom.Name == null ? watch.DirectoryPath:
                    Path.Combine(watch.DirectoryPath, mvFrom.Name);

                GenerateEvent(WatcherEvent.EventType.Deleted, path, IsSet(InotifyMask.Directory, mvFrom.Mask));
            }

            // Disarms the timer once the store is empty; the running-flag check also covers a
            // timer already disposed by StopDispatching.
            lock (mSyncLock)
            {
                if (!mbIsMvCandidateCleanerTimerRunnig)
                    return;

                if (!mMvCandidates.IsEmpty())
                    return;

                mMvCandidateCleanerTimer.Change(Timeout.Infinite, Timeout.Infinite);
                mbIsMvCandidateCleanerTimerRunnig = false;
            }
        }

        void ProcessEvents(byte[] buffer, int length)
        {
            // StartReadEvents and EndReadEvents bracket each batch, and the finally keeps them
            // paired even when parsing throws.
            mEvents.StartReadEvents();
            try
            {
                InotifyEvent evt;
                int offSet = 0;

                while (length > offSet)
                {
                    // ReadEvent returns the bytes one record takes; a zero or negative count ends
                    // the batch.
                    int bytesRead = InotifyEventReader.ReadEvent(buffer, offSet, length, out evt);

                    if (bytesRead <= 0)
                        break;

                    offSet += bytesRead;

                    // An overflow means records were lost, so the batch is abandoned by throwing;
                    // EventsMonitor then queues a Clean event and stops.
                    if (IsSet(InotifyMask.Overflow, evt.Mask))
                    {
                        mLog.Warn("InotifyWatcher: Too many events. Event queue overflown.");
                        throw new Exception("Too many events. Event queue overflown");
                    }

                    ProcessEvent(evt);
                }
            }
            finally
            {
                mEvents.EndReadEvents();
            }
        }

        void ProcessEvent(InotifyEvent evt)
        {
            mLog.DebugFormat("InotifyWatcher. Event {0} name {1} mask {2}",
                evt.WatchDescriptor, evt.Name, evt.Mask);

            // IsSet is true if any interesting bit is present.
            if (!IsSet(INTERESTING_EVENTS, evt.Mask))
                return;

            // Entries on the root that WkChecker.IsWkConfigDir accepts produce no events.
            if (IsEventOnRootDirectoryWatch(evt) && WkChecker.IsWkConfigDir(evt.Name))
                return;

            InotifyWatch watch;
            // Records for a descriptor no longer cached, such as one removed after DeleteSelf, are
            // dropped.
            if (!mWatches.TryGetWatch (evt.WatchDescriptor, out watch))
            {
                mLog.InfoFormat("InotifyWatcher. Watch not found for event {0} (mask {1}, name {2}). Discarded event.",
                    evt.WatchDescriptor, evt.Mask, evt.Name);
                return;
            }

            // A move of any directory other than the root is ignored here, since the parent watch
            // reports it through MovedFrom and MovedTo; moving the root ends watching.
            if (IsSet(InotifyMask.MoveSelf, evt.Mask))
            {
                if (!IsEventOnRootDirectoryWatch(evt))
                    return;

                GenerateEvent(WatcherEvent.EventType.Deleted, mFullPath, true);
                StopDispatching();
                return;
            }

            // A deleted directory always loses its watch; only the root's deletion is reported and
            // stops the watcher.
            if (IsSet (InotifyMask.DeleteSelf, evt.Mask))
            {
                UnregisterWatch(watch);
                if (!IsEventOnRootDirectoryWatch(evt))
                    return;

                GenerateEvent(WatcherEvent.EventType.Deleted, mFullPath, true);
                StopDispatching();
                return;
            }

            // A record without a name concerns the watched directory itself.
            string path = evt.Name == null ? watch.DirectoryPath :
                Path.Combine(watch.DirectoryPath, evt.Name);

            bool bIsDir = IsSet(InotifyMask.Directory, evt.Mask);

            // The checks run in this order and each one returns, so a mask with several bits
            // yields only the first matching event.
            if (IsSet(InotifyMask.Modify | InotifyMask.Attrib, evt.Mask))
            {
                GenerateEvent(WatcherEvent.EventType.Changed, path, bIsDir);
                return;
            }

            if (IsSet(InotifyMask.Create, evt.Mask))
            {
                GenerateEvent(WatcherEvent.EventType.Created, path, bIsDir);
                // A new directory's subtree is listed and watched, because entries created there
                // before its watch existed would produce no records.
                if (bIsDir)
                {
                    // find and monitor recursivelly
                    StartMonitoringDirectory(path);

                    GenerateEvent(WatcherEvent.EventType.Deleted, path, bIsDir);
                }

                return;
            }

            if (IsSet(InotifyMask.Delete, evt.Mask))
            {
                GenerateEvent(WatcherEvent.EventType.Deleted, path, bIsDir);
                return;
            }

            if (IsSet(InotifyMask.MovedFrom, evt.Mask))
            {
                // A nameless MovedFrom on the root watch is taken as the root leaving, so it is
                // reported as deleted and watching ends.
                if (IsEventOnRootDirectoryWatch(evt) && evt.Name == null)
                {
                    GenerateEvent(WatcherEvent.EventType.Deleted, mFullPath, true);
                    StopDispatching();
                    return;
                }

                // Kept by cookie until the MovedTo arrives or the cleaner timer reports it as
                // deleted.
                mMvCandidates.AddMovedFrom(evt);
                return;
            }

            if (!IsSet(InotifyMask.MovedTo, evt.Mask))
                return;

            InotifyEvent movedFrom;
            // No matching MovedFrom means the entry came from outside the watched tree, so it is
            // reported as Created, and a directory also gets its subtree watched.
            if (!mMvCandidates.TryGetMovedFrom(evt.Cookie, out movedFrom))
            {
                mLog.DebugFormat("InotifyWatcher. MovedFrom event not found for {0} (name {1}). An added event will be used",
                    evt.WatchDescriptor, evt.Name);
                GenerateEvent(WatcherEvent.EventType.Created, path, IsSet(InotifyMask.Directory, evt.Mask));
                if (bIsDir)
                    StartMonitoringDirectory(path);
                return;
            }

            InotifyWatch movedFromWatch = null;
            // Without the source watch there is no old path, so the move becomes a Created event.
            if(!mWatches.TryGetWatch(
                movedFrom.WatchDescriptor, out movedFromWatch))
            {
                mLog.InfoFormat("InotifyWatcher. Watch not found for movedFrom event {0} (name {1}), so event movedTo {2} (path:{3}) is converted on an added event.",
                    movedFrom.WatchDescriptor, movedFrom.Name, evt.WatchDescriptor, evt.Name);
                GenerateEvent(WatcherEvent.EventType.Created, path, IsSet(InotifyMask.Directory, evt.Mask));
                return;
            }


            // Example: a MovedFrom on the watch for /w/x named a and a MovedTo on the watch for
            // /w/y named b, with the same cookie, give Moved from /w/x/a to /w/y/b.
            string oldPath = movedFrom.Name == null ? movedFromWatch.DirectoryPath :
                Path.Combine(movedFromWatch.DirectoryPath, movedFrom.Name);

            // A renamed directory's watches keep their descriptors, so the cached paths must
            // follow the rename before later records resolve against them.
            if (bIsDir)
                mWatches.UpdatePaths(oldPath, path);

            GenerateMovedEvent(oldPath, path, bIsDir);
        }

        bool IsEventOnRootDirectoryWatch(InotifyEvent evt)
        {
            lock (mSyncLock)
            {
                // False until StartDispatching assigns the root watch, and again after a stop.
                if (mRootWatch == null)
                    return false;

                return mRootWatch.WatchDescriptor == evt.WatchDescriptor;
            }
        }

        static bool IsSet(InotifyMask toCheck, InotifyMask mask)
        {
            // True when any bit of toCheck is set, not only when all of them are.
            return (mask & toCheck) != 0;
        }

        void GenerateEvent(WatcherEvent.EventType type, string path, bool bIsDir)
        {
            WatcherEvent evt = new WatcherEvent();
            evt.Path = path;
            evt.Type = type;
            evt.bIsDirectory = bIsDir;
            mEvents.AddEvent(evt);
        }

        void GenerateMovedEvent(string oldPath, string newPath, bool bIsDir)
        {
            WatcherMovedEvent evt = new WatcherMovedEvent();
            evt.OldPath = oldPath;
            evt.Path = newPath;
            evt.Type = WatcherEvent.EventType.Moved;
            evt.bIsDirectory = bIsDir;
            mEvents.AddEvent(evt);
        }

        /// <summary>
        /// Used by EventsMonitor's failure path: mEvents.Clean runs first, then one Clean event for
        /// the root directory is queued.
        /// </summary>
        void GenerateCleanAllEvent()
        {
            WatcherEvent evt = new WatcherEvent();
            evt.bIsDirectory = true;
            evt.Path = mFullPath;
            evt.Type = WatcherEvent.EventType.Clean;
            mEvents.Clean();
            mEvents.AddEvent(evt);
        }

        void UnregisterWatch(InotifyWatch dirWatch)
        {
            lock (mSyncLock)
            {
                // Once a stop has closed the descriptor, nothing is removed, not even the cache
                // entry; StopDispatching itself gets here while mFD is still open.
                if (mbIsStopped &&
                    ((long)mFD == -1))
                    return;

                RemoveWatch(mFD, dirWatch.WatchDescriptor);
            }

            mWatches.RemoveWatch(dirWatch);
        }

        InotifyWatch RegisterWatch(string directory)
        {
            // Directories contained in mIgnoredDirPath are never watched, and nothing is cached
            // for them.
            if (PathHelper.IsContainedOn(directory, mIgnoredDirPath))
                return null;

            int watch;
            // The native add runs under mSyncLock, so StopDispatching cannot close mFD in between;
            // a stopped watcher adds nothing and returns null.
            lock (mSyncLock)
            {
                if (mbIsStopped)
                    return null;

                watch = AddDirectoryWatch(mFD, directory);
            }

            InotifyWatch createdWatch = new InotifyWatch (watch, directory);
            mWatches.AddWatch(createdWatch);

            return createdWatch;
        }

        static int AddDirectoryWatch(IntPtr fd, string directory)
        {
            // -1 means failure; the error code then decides which exception is thrown.
            int watch = AddWatch(fd, directory, DIRECTORY_WATCH_MASK);
            if (watch != -1)
                return watch;

            int lastError = Marshal.GetLastWin32Error();
            if (lastError != WATCHERS_LIMIT_ERROR_CODE)
                throw new Win32Exception(lastError);

            // The watch-limit case keeps the native code in the exception so IsWatchLimitException
            // recognizes it, and it puts the current limit in the message.
            string maxUserWatches = GetMaxUserWatches();

            string error = string.Format(
                "The per-user inotify watches limit of {0} has been reached. " +
                    "If you're experiencing problems with your application, increase that limit in /proc/sys/fs/inotify/max_user_watches.",
                maxUserWatches);

            // Needs the new constructor with nativeErrorCode to be informed
            throw new Win32Exception(lastError, error);
        }

        static string GetMaxUserWatches()
        {
            try
            {
                // Reads the first line of the limit file; any failure gives "(unknown)".
                using (var sr = new StreamReader("/proc/sys/fs/inotify/max_user_watches"))
                {
                    return sr.ReadLine();
                }
            }
            catch
            {
                return "(unknown)";
            }
        }

        static bool CheckIsAvailable()
        {
            try
            {
                // Probe only: the instance is closed right away, and any exception counts as
                // unavailable.
                IntPtr fd = GetInotifyInstance();
                if ((long)fd == -1)
                {
                    mLog.Warn("Watcher disabled. Inotify is not available.");
                    return false;
                }

                Close(fd);
                return true;
            }
            catch(Exception ex)
            {
                mLog.WarnFormat("Watcher disabled. Inotify is not available. Error:{0}", ex.Message);
                return false;
            }
        }

        static bool IsWatchLimitException(Exception ex)
        {
            // Only a Win32Exception carrying WATCHERS_LIMIT_ERROR_CODE counts; other errors leave
            // mbIsWatchLimitReached unchanged.
            if (!(ex is Win32Exception))
                return false;

            return ((Win32Exception)ex).NativeErrorCode == WATCHERS_LIMIT_ERROR_CODE;
        }
        #endregion

        /// <summary>
        /// Process-wide cache for IsInotifyAvailable, guarded by mIsAvailableLock.
        /// </summary>
        static bool mbIsAvailable = false;
        static bool mbIsAvailableInitialized = false;
        static object mIsAvailableLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");
    }
}
