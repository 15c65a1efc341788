/*
 * Keeps a map from inotify watch descriptor to the watch and its directory path, and every
 * operation locks the dictionary itself. Watches are added or replaced by descriptor, looked up,
 * removed, copied out or cleared. When a directory is renamed, UpdatePaths rewrites the stored
 * path of that directory and of every watch beneath it.
 */
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders.Inotify
{
    internal class InotifyWatcher_WatchesCache
    {
        internal void AddWatch(InotifyWatch watch)
        {
            lock(mCache)
            {
                InotifyWatch oldWatch;
                // A descriptor that is already present is overwritten, not rejected, so a repeated
                // descriptor keeps only the newest path; a differing path is only logged.
                if (!mCache.TryGetValue(watch.WatchDescriptor, out oldWatch))
                {
                    mCache.Add(watch.WatchDescriptor, watch);
                    return;
                }

                if (oldWatch.DirectoryPath != watch.DirectoryPath)
                    mLog.DebugFormat("InotifierWatcher. The watch {0} has an out-of-date path {1} (the right one is {2})",
                        watch.WatchDescriptor, oldWatch.DirectoryPath, watch.DirectoryPath);

                mCache[watch.WatchDescriptor] = watch;
            }
        }

        internal bool RemoveWatch(InotifyWatch watch)
        {
            lock(mCache)
            {
                return mCache.Remove(watch.WatchDescriptor);
            }
        }

        internal bool TryGetWatch(int watchDescriptor, out InotifyWatch watch)
        {
            lock (mCache)
            {
                return mCache.TryGetValue(watchDescriptor, out watch);
            }
        }

        internal IList<InotifyWatch> GetAllWatches()
        {
            lock(mCache)
            {
                // Returns a copy so callers can enumerate it without holding the lock while other
                // threads change the cache.
                return new List<InotifyWatch>(mCache.Values);
            }
        }

        internal void Clear()
        {
            lock(mCache)
            {
                mCache.Clear();
            }
        }

        internal void UpdatePaths(string oldPath, string newPath)
        {
            // Appending the separator makes the prefix test match whole path components: with
            // oldPath "/a/b", "/a/b/c" matches but "/a/bc" does not.
            string oldDirectoryPath = oldPath + Path.DirectorySeparatorChar;
            string newDirectoryPath = newPath + Path.DirectorySeparatorChar;

            lock(mCache)
            {
                // Replacements are gathered first and written after the loop, because assigning
                // into the dictionary while enumerating its Values would throw.
                IList<InotifyWatch> watchesForModify = new List<InotifyWatch>();

                foreach(InotifyWatch current in mCache.Values)
                {
                    if (current.DirectoryPath == oldPath)
                    {
                        mLog.DebugFormat("InotifyWatcher. UpdatedWatch {0} -> {1}", oldPath, newPath);
                        watchesForModify.Add(new InotifyWatch(
                            current.WatchDescriptor, newPath));
                        continue;
                    }

                    if (!current.DirectoryPath.StartsWith(oldDirectoryPath))
                        continue;

                    // Swaps the old prefix for the new one: renaming "/a/b" to "/a/x" turns
                    // "/a/b/c/d" into "/a/x/c/d".
                    string newWatchPath = newDirectoryPath +
                        current.DirectoryPath.Substring(oldDirectoryPath.Length);

                    mLog.DebugFormat("InotifyWatcher. UpdatedWatch {0} -> {1}",
                        current.DirectoryPath, newWatchPath);

                    watchesForModify.Add(new InotifyWatch(
                        current.WatchDescriptor, newWatchPath));
                }

                foreach (InotifyWatch watch in watchesForModify)
                    mCache[watch.WatchDescriptor] = watch;
            }
        }

        Dictionary<int, InotifyWatch> mCache = new Dictionary<int, InotifyWatch>();

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");
    }
}
