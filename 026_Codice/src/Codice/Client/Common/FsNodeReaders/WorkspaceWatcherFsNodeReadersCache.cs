/*
 * Keeps one process-wide cache of watcher-based file system readers, keyed by workspace client
 * path with the platform path comparer. Every public operation first passes the availability gate,
 * so a disabled watcher, a dynamic workspace or a missing platform watcher makes the cache inert.
 * A reader is built and stored under the lock, but it is started after the lock is released and
 * only by the call that created it. Cleaning a workspace or clearing the cache removes entries and
 * closes their readers. On Mac, a builder must be set through SetMacFsWatcherBuilder before any
 * watcher can exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Codice.CM.Common;
using Codice.Client.Common.FsNodeReaders.Watcher;
using Codice.Utils;
using static Codice.Client.Common.FsReader;
namespace Codice.Client.Common.FsNodeReaders
{
    public class WorkspaceWatcherFsNodeReadersCache
    {
        private static readonly WorkspaceWatcherFsNodeReadersCache mInstance;
        private object mSyncLock = new object();
        /// <summary>
        /// Set by DisableWatcher and read without the lock; nothing shown resets it, so once it is
        /// set every method treats the watcher as unavailable.
        /// </summary>
        private bool mIsWatcherDisabled = false;
        private WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder mMacFsWatcherBuilder;
        /// <summary>
        /// Values can be null when no platform watcher could be built; the null is cached just like
        /// a real reader.
        /// </summary>
        private Dictionary<string, IWatcherFsReader> mWatcherReaders = new Dictionary<string, IWatcherFsReader>(PathHelper.GetPathComparer());

        private WorkspaceWatcherFsNodeReadersCache()
        {
        }
        public static WorkspaceWatcherFsNodeReadersCache Get()
        {
            return mInstance;
        }
        /// <summary>
        /// Only looks up an existing entry and never creates one; it returns true with a null
        /// watcher when a failed build was cached.
        /// </summary>
        public bool TryGetWorkspaceFsNodeReader(WorkspaceInfo wkInfo, out IWatcherFsReader watcher)
        {
            watcher = null;
            if (!IsWatcherAvailable(mIsWatcherDisabled, wkInfo, GetMacFsWatcherBuilder()))
            {
                return false;
            }
            lock (mSyncLock)
            {
                return mWatcherReaders.TryGetValue(wkInfo.ClientPath, out watcher);
            }
        }
        /// <summary>
        /// Falls back to the default reader when the watcher is unavailable or its build produced
        /// null.
        /// </summary>
        public IFsNodeReader GetWorkspaceFsNodeReader(WorkspaceInfo wkInfo, IBuildIsRelevantNewChange buildIsRelevantNewChange)
        {
            IFsNodeReader fsNodeReader = DefaultFsNodeReader.GetDefaultReader();
            IFsNodeReader workspaceWatcherFsReader = GetWorkspaceWatcherFsReader(wkInfo, buildIsRelevantNewChange);
            return (workspaceWatcherFsReader != null) ? workspaceWatcherFsReader : fsNodeReader;
        }
        public IWatcherFsReader GetWorkspaceWatcherFsReader(WorkspaceInfo wkInfo, IBuildIsRelevantNewChange buildIsRelevantNewChange)
        {
            WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder macFsWatcherBuilder = GetMacFsWatcherBuilder();
            if (!IsWatcherAvailable(mIsWatcherDisabled, wkInfo, macFsWatcherBuilder))
            {
                return null;
            }
            bool bCreated = false;
            IWatcherFsReader watcherFsReader;
            lock (mSyncLock)
            {
                // A cached null counts as present, so a failed build is not retried until the
                // entry is cleaned.
                if (!mWatcherReaders.TryGetValue(wkInfo.ClientPath, out watcherFsReader))
                {
                    // The relevance filter is built only when a new reader is created for this
                    // path.
                    watcherFsReader = BuildWatcherFsReader(wkInfo, DefaultFsNodeReader.GetDefaultReader(), macFsWatcherBuilder, buildIsRelevantNewChange.Build(wkInfo));
                    mWatcherReaders[wkInfo.ClientPath] = watcherFsReader;
                    bCreated = true;
                }
            }
            // On Mac this call pauses 20 ms every time, whether the reader was created or came
            // from the cache.
            if (PlatformIdentifier.IsMac())
            {
                Thread.Sleep(20);
            }
            // Only the creating call starts watching, and it does so outside the lock, so
            // concurrent callers may receive the cached reader before it has started.
            if (bCreated && watcherFsReader != null)
            {
                watcherFsReader.StartWatching();
            }
            return watcherFsReader;
        }
        public void CleanWorkspaceFsNodeReader(WorkspaceInfo wkInfo)
        {
            // Returns early when the watcher is unavailable, which leaves any cached entry in
            // place.
            if (!IsWatcherAvailable(mIsWatcherDisabled, wkInfo, GetMacFsWatcherBuilder()))
            {
                return;
            }
            IWatcherFsReader watcherFsReader;
            lock (mSyncLock)
            {
                if (!mWatcherReaders.TryGetValue(wkInfo.ClientPath, out watcherFsReader))
                {
                    return;
                }
                // The entry is removed under the lock, but the reader is closed after the lock is
                // released.
                mWatcherReaders.Remove(wkInfo.ClientPath);
            }
            // A cached null entry is skipped here.
            if (watcherFsReader != null)
            {
                watcherFsReader.Close();
            }
        }
        public bool IsWatcherEnabled(WorkspaceInfo wkInfo)
        {
            return IsWatcherAvailable(mIsWatcherDisabled, wkInfo, GetMacFsWatcherBuilder());
        }
        /// <summary>
        /// Replacing the builder affects only readers built later; cached readers keep the watcher
        /// they were built with.
        /// </summary>
        public void SetMacFsWatcherBuilder(WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder macFsWatcherBuilder)
        {
            lock (mSyncLock)
            {
                mMacFsWatcherBuilder = macFsWatcherBuilder;
            }
        }
        public static IWatcherFsReader BuildWatcherFsReader(WorkspaceInfo wkInfo, IFsNodeReader defaultReader, WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder macFsWatcherBuilder, IIsRelevantNewChange isRelevantNewChange)
        {
            // Path.Combine joins the client path and the configured directory; if GetWkConfigDir
            // returned an absolute path, that path would be used on its own.
            string wkConfigDir = Path.Combine(wkInfo.ClientPath, ClientConfig.Get().GetWkConfigDir());
            WatcherFsNodeReader.IFsWatcher watcher = WorkspaceWatcherFsNodeReadersCache.BuildWatcher(wkInfo.ClientPath, wkConfigDir, macFsWatcherBuilder);
            if (watcher == null)
            {
                return null;
            }
            return new WatcherFsNodeReader(wkInfo.ClientPath, defaultReader, watcher, isRelevantNewChange);
        }
        public void DisableWatcher()
        {
            mIsWatcherDisabled = true;
        }
        private static bool IsWatcherAvailable(bool isWatcherDisabled, WorkspaceInfo wkInfo, WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder macFsWatcherBuilder)
        {
            // Windows always qualifies; Mac needs a builder; any other platform needs both Mono
            // and inotify, so Linux without Mono yields false.
            return !isWatcherDisabled && wkInfo != null && ClientConfig.Get().IsWatcherEnabled() && !Codice.CM.WorkspaceServer.IsDynamicWorkspace.Check(wkInfo) && (PlatformIdentifier.IsWindows() || (PlatformIdentifier.IsMac() ? macFsWatcherBuilder != null : (PlatformIdentifier.IsRunningUnderMono() && InotifyWatcher.IsInotifyAvailable())));
        }
        private static WatcherFsNodeReader.IFsWatcher BuildWatcher(string wkPath, string wkConfigDir, WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder macFsWatcherBuilder)
        {
            // Anything that is neither Windows nor Mac falls through to inotify.
            if (PlatformIdentifier.IsWindows())
            {
                return new DotNetFsWatcher(wkPath, wkConfigDir);
            }
            if (PlatformIdentifier.IsMac())
            {
                if (macFsWatcherBuilder == null)
                {
                    return null;
                }
                return macFsWatcherBuilder.Build(wkPath, wkConfigDir);
            }
            return InotifyWatcher.Build(wkPath, wkConfigDir);
        }
        internal void Clear()
        {
            // Unlike CleanWorkspaceFsNodeReader, this closes every reader while still holding the
            // lock.
            lock (mSyncLock)
            {
                foreach (IWatcherFsReader current in mWatcherReaders.Values)
                {
                    if (current != null)
                    {
                        current.Close();
                    }
                }
                mWatcherReaders.Clear();
            }
        }
        private WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder GetMacFsWatcherBuilder()
        {
            WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder result;
            // Takes a snapshot of the builder under the lock, so one call works with a single
            // value even if another thread sets a new one.
            lock (mSyncLock)
            {
                result = mMacFsWatcherBuilder;
            }
            return result;
        }

        static WorkspaceWatcherFsNodeReadersCache()
        {
            mInstance = new WorkspaceWatcherFsNodeReadersCache();
        }
        /// <summary>
        /// Supplies the Mac file system watcher; a null result from Build makes
        /// BuildWatcherFsReader return null.
        /// </summary>
        public interface IMacFsWatcherBuilder
        {
            WatcherFsNodeReader.IFsWatcher Build(string wkPath, string wkConfigDir);
        }
    }
}
