/*
 * Resolves a path to the spelling its directory listing reports, caching every entry of each
 * parent directory it reads. GetPath first checks the cache. On a miss it resolves the parent,
 * from the cache or Platform.GetPath, then lists that parent through the IFsReader and records the
 * parent and all its children. After that it checks the cache again. If the path is still unknown,
 * it falls back to Platform.GetPath, or to Platform.GetSymLinkPath when symlinks are requested.
 * Cache lookups and inserts happen inside GetPath's lock.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Utils;

namespace Codice.Client.Common
{
    public class PathResolver : IPathResolver
    {
        internal class FSItemInfo
        {
            internal string Path;
            internal ResolverItemType ItemType;
            internal DateTime LastWriteTimeUtc;
            internal long Size;

            internal FSItemInfo(
                string path, DateTime writeTimeUtc, bool bIsDir, long size)
            {
                Path = path;
                ItemType = bIsDir ? ResolverItemType.Directory : ResolverItemType.File;
                LastWriteTimeUtc = writeTimeUtc;
                Size = size;
            }
        }

        public PathResolver() : this(new FsReader())
        {
        }

        public PathResolver(IFsReader fsReader)
        {
            mFSReader = fsReader;
            mCache = new Dictionary<CachedPlasticPath, FSItemInfo>();
        }

        internal class CachedPlasticPath
        {
            internal CachedPlasticPath(String path)
            {
                mPath = path;
                mHash = -1;
            }

            /// <summary>
            /// Equals ignores case on every platform, but GetHashCode folds case only on Windows,
            /// so elsewhere two keys match only when their hashes also agree.
            /// </summary>
            public override bool Equals(object obj)
            {
                return string.Compare(mPath, ((CachedPlasticPath)obj).mPath, true) == 0;
            }

            public override int GetHashCode()
            {
                // -1 marks a hash not yet computed; later calls reuse the stored value.
                if (mHash != -1)
                    return mHash;

                // This lowercases the key's own copy only; the path returned to callers comes from
                // FSItemInfo.Path.
                if (PlatformIdentifier.IsWindows())
                    mPath = mPath.ToLower();

                mHash = mPath.GetHashCode();
                return mHash;
            }

            public string mPath;
            int mHash;
        }

        public string GetPath(string path)
        {
            return GetPath(path, false);
        }

        public string GetPath(string path, bool processSymlinks)
        {
            lock (mLock)
            {
                FSItemInfo info;

                // A hit returns the listing's spelling without touching the file system.
                if (TryGetInfo(path, out info))
                    return info.Path;

                // case: just to check the root of the drive
                if (Platform.IsWindowsVolumeSpecifier(path))
                    path = path + Path.DirectorySeparatorChar;

                path = Platform.GetAbsolutePath(path);
                // For "C:", which becomes "C:\" above, GetDirectoryName returns null, so the root
                // serves as its own directory.
                string dir = Path.GetDirectoryName(path);

                // case: drive root paths, we shouldn't treat them as directories,
                // it's the leaf of the drive actually
                if (dir == null)
                    dir = path;

                // grab the directory where the storage object should be located
                string platformDir = null;
                FSItemInfo cachedDirInfo;

                if (TryGetInfo(dir, out cachedDirInfo))
                    platformDir = cachedDirInfo.Path;

                if (platformDir == null)
                    platformDir = Platform.GetPath(dir);

                // bad parent
                if (platformDir == null)
                    return null;

                // Listing the whole parent caches all siblings, so later lookups of any of them
                // hit at the first TryGetInfo.
                IList<FsNode> children = mFSReader.GetNodes(platformDir);

                if (children != null)
                {
                    AddDirectoryChildren(platformDir, children);

                    if (TryGetInfo(path, out info))
                        return info.Path;
                }

                // This is reached when the path is absent from the listing or is a symlink,
                // because Add never caches symlinks.
                if (processSymlinks)
                    return Platform.GetSymLinkPath(path);

                return Platform.GetPath(path);
            }
        }

        public string GetPathWithSymlink(string path, bool processSymlinks)
        {
            // The symlink target is used only when the caller asks for it and SymlinkSupport
            // allows it; otherwise this returns the resolved GetPath result.
            if (!processSymlinks ||
                !SymlinkSupport.IsUnixOrEnabled())
            {
                return GetPath(path);
            }

            return Platform.GetSymLinkPath(path);
        }

        bool TryGetInfo(string path, out FSItemInfo info)
        {
            CachedPlasticPath cachedPath = new CachedPlasticPath(path);
            return mCache.TryGetValue(cachedPath, out info);
        }

        void Add(
            string path, DateTime lastModifiedUtc, bool bIsDir, long size)
        {
            // Symlinks stay out of the cache, so each lookup of one reaches the Platform fallback
            // in GetPath.
            if (Platform.IsSymlink(path))
                return;

            CachedPlasticPath cachedPath = new CachedPlasticPath(path);
            FSItemInfo info = new FSItemInfo(path, lastModifiedUtc, bIsDir, size);
            // The indexer overwrites an existing entry, so re-listing a directory refreshes its
            // children's metadata.
            mCache[cachedPath] = info;
        }

        void AddDirectoryChildren(string platformParent, IEnumerable<FsNode> children)
        {
            // The parent is stored as a directory with placeholder time and size, since only its
            // spelling is known here.
            Add(platformParent, DateTime.MinValue, true, 0);

            if (children == null)
                return;

            foreach (FsNode child in children)
            {
                Add(Path.Combine(platformParent, child.Name),
                    child.LastModifiedUtc, child.IsDir, child.Size);
            }
        }

        IFsReader mFSReader;
        Dictionary<CachedPlasticPath, FSItemInfo> mCache;
        /// <summary>
        /// mLock serialises access to mCache, which a Dictionary does not do by itself.
        /// </summary>
        object mLock = new object();
    }
}
