/*
 * Caches directory listings keyed by their path relative to the watcher root, filling misses from
 * the wrapped reader. The watcher uses the other methods to evict a parent listing, evict a
 * subtree, or rekey a moved subtree. Every dictionary access happens under its own lock, and keys
 * compare with the platform path comparer.
 */
using System;
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders
{
    class WatcherFsNodesCache
    {
        internal WatcherFsNodesCache(
            string rootPath,
            FsReader.IFsNodeReader fsReader)
        {
            mRootPath = rootPath;
            mFsReader = fsReader;
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, or reads and caches it on a miss. A null
        /// result is not cached, so the next call reads again. The disk read runs inside the lock,
        /// so concurrent lookups wait for it.
        /// </summary>
        internal IList<FsNode> GetCachedDirectoryChildren(string directory)
        {
            // The root prefix is cut by length, so directory has to start with the root. For
            // example, root "/wk" and "/wk/src" give "/src".
            string relativePath = GetRelativePath(directory);

            IList<FsNode> fsNodes;

            lock (mSyncLock)
            {
                if (mCache.TryGetValue(relativePath, out fsNodes))
                    return fsNodes;

                fsNodes = mFsReader.GetDirectoryChildren(directory);

                if (fsNodes == null)
                    return fsNodes;

                mCache[relativePath] = fsNodes;
            }

            return fsNodes;
        }

        internal void Clear()
        {
            lock (mSyncLock)
            {
                mCache.Clear();
            }
        }

        internal bool IsEmpty()
        {
            lock (mSyncLock)
            {
                return mCache.Count == 0;
            }
        }

        /// <summary>
        /// Moving "/a" to "/b" rekeys "/a" and "/a/x" as "/b" and "/b/x". The node lists are moved
        /// unchanged.
        /// </summary>
        internal void UpdateContentUnderMovedPath(string srcPath, string dstPath)
        {
            string relativeSrcPath = GetRelativePath(srcPath);
            string relativeDstPath = GetRelativePath(dstPath);

            lock (mSyncLock)
            {
                // The matching keys are collected into a separate list first, because removing
                // entries while enumerating mCache.Keys would throw.
                IList<string> cachedDirectoriesUnderSrcPath = GetDirectoriesUnderPath(relativeSrcPath);

                foreach (string cachedDirectory in cachedDirectoriesUnderSrcPath)
                {
                    IList<FsNode> fsNodes;
                    if (!mCache.TryGetValue(cachedDirectory, out fsNodes))
                        continue;

                    mCache.Remove(cachedDirectory);

                    string updatedPath = UpdatePath(
                        cachedDirectory, relativeSrcPath, relativeDstPath);

                    mCache[updatedPath] = fsNodes;

                    mLog.DebugFormat(
                        "Watcher: '{0}'. Updated cached entries from '{1}' to '{2}'.",
                        mRootPath, cachedDirectory, updatedPath);
                }
            }
        }

        /// <summary>
        /// For "/wk/src/f.cs" the evicted key is "/src". A missing key is a no-op for Remove.
        /// </summary>
        internal void CleanParentDirectoryContent(string path)
        {
            string relativePath = GetRelativePath(System.IO.Path.GetDirectoryName(path));

            lock (mSyncLock)
            {
                mCache.Remove(relativePath);
            }

            mLog.DebugFormat(
                "Watcher: '{0}'. Cleaned '{1}' cached entries.",
                mRootPath, relativePath);
        }

        internal void CleanContentUnderPath(string path)
        {
            string relativePath = GetRelativePath(path);

            lock (mSyncLock)
            {
                IList<string> cachedDirectoriesUnderPath = GetDirectoriesUnderPath(relativePath);

                foreach (string cachedDirectory in cachedDirectoriesUnderPath)
                {
                    mCache.Remove(cachedDirectory);

                    mLog.DebugFormat(
                        "Watcher: '{0}'. Cleaned '{1}' cached entries.",
                        mRootPath, cachedDirectory);
                }
            }
        }

        /// <summary>
        /// Callers hold mSyncLock. The result includes the exact key plus every key starting with
        /// the prefix from PathHelper.GetPathWithSlash.
        /// </summary>
        IList<string> GetDirectoriesUnderPath(string relativePath)
        {
            IList<string> relativePathList = new List<string>();

            if (mCache.ContainsKey(relativePath))
                relativePathList.Add(relativePath);

            string pathWithSlash = PathHelper.GetPathWithSlash(relativePath);
            StringComparison pathComparison = PathHelper.GetPathComparison();

            foreach (string directory in mCache.Keys)
            {
                // GetPathComparison() is required because some unit tests set their mock
                // to PlatformIdentifier.IsMac(). The proper solution is to make the unit tests
                // use PathHelper instead of requesting the current OS from the platform identifier.
                if (!directory.StartsWith(pathWithSlash, pathComparison))
                    continue;

                relativePathList.Add(directory);
            }

            return relativePathList;
        }

        string GetRelativePath(string path)
        {
            return path.Substring(mRootPath.Length);
        }

        /// <summary>
        /// For example, path "/a/x" with src "/a" and dst "/b" gives "/b/x"; path has to start with
        /// srcPath.
        /// </summary>
        static string UpdatePath(string path, string srcPath, string dstPath)
        {
            return dstPath + path.Substring(srcPath.Length);
        }

        readonly FsReader.IFsNodeReader mFsReader;
        readonly string mRootPath;

        readonly object mSyncLock = new object();

        readonly Dictionary<string, IList<FsNode>> mCache =
            new Dictionary<string, IList<FsNode>>(PathHelper.GetPathComparer());

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodeReader");
    }
}
