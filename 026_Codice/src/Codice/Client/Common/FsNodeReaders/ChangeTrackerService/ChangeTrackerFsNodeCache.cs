/*
 * Keeps an in-memory map from a directory path to its list of child nodes, updates it when change
 * notifications arrive, and answers directory listings from it. Delete, move and update calls edit
 * the dictionary in place, each while holding the same lock. A missing parent listing or child
 * name makes single-node delete and move do nothing. Directory-wide delete and move walk
 * subdirectories breadth-first through the cached child lists, so they reach only directories
 * listed in the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.FsNodeReaders;
using Codice.LogWrapper;
using static Codice.Client.Common.FsReader;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public class ChangeTrackerFsNodeCache : IChangeTrackerFsNodeCache, IFsNodeReader
    {
        /// <summary>
        /// The dictionary is stored by reference, not copied, so the caller's entries are served
        /// and edits made here show through the caller's reference.
        /// </summary>
        public ChangeTrackerFsNodeCache(
            string wkPath,
            IFsNodeReader fsReader,
            Dictionary<string, List<FsNode>> fsNodesCache)
        {
            mWkPath = wkPath;
            mFsReader = fsReader;
            mFsNodesCache = fsNodesCache;
        }

        string IChangeTrackerFsNodeCache.WorkspacePath
        {
            get { return mWkPath; }
        }

        void IChangeTrackerFsNodeCache.DeleteFsNode(string parentPath, string name)
        {
            IEqualityComparer<string> pathComparer = PathHelper.GetPathComparer();

            lock (mSyncLock)
            {
                List<FsNode> children;
                if (!mFsNodesCache.TryGetValue(parentPath, out children) || children == null)
                    return;

                // The first child whose name the platform path comparer treats as equal is the one
                // removed.
                int childIndex = FindChildIndex(name, children, pathComparer);
                if (childIndex == -1)
                    return;

                children.RemoveAt(childIndex);
            }
        }

        void IChangeTrackerFsNodeCache.DeleteFsNodesInsideDir(string path)
        {
            Queue<string> dirsToCheck = new Queue<string>();
            dirsToCheck.Enqueue(path);

            string currentPath;
            List<FsNode> children;

            lock (mSyncLock)
            {
                while (dirsToCheck.Count > 0)
                {
                    currentPath = dirsToCheck.Dequeue();

                    if (!mFsNodesCache.TryGetValue(currentPath, out children))
                        continue;

                    // The entry is dropped before its children are read, and a null listing is
                    // still dropped. Deleting "w/a" whose list holds directory "b" also removes
                    // the "w/a/b" entry on the next pass.
                    mFsNodesCache.Remove(currentPath);

                    if (children == null)
                        continue;

                    foreach (FsNode child in children)
                    {
                        if (child.IsDir)
                            dirsToCheck.Enqueue(Path.Combine(currentPath, child.Name));
                    }
                }
            }
        }

        void IChangeTrackerFsNodeCache.MoveFsNode(
            string srcParentPath, string srcName,
            string dstParentPath, string dstName)
        {
            IEqualityComparer<string> pathComparer = PathHelper.GetPathComparer();

            bool isParentChange = !pathComparer.Equals(srcParentPath, dstParentPath);
            // The names are compared with ==, which is case-sensitive. When only the parent
            // changes and the name is unchanged, the same node object is moved. Otherwise a copy
            // carrying the new name is built.
            bool isMoveOnly = isParentChange && srcName == dstName;

            lock (mSyncLock)
            {
                List<FsNode> srcChildren;
                if (!mFsNodesCache.TryGetValue(srcParentPath, out srcChildren) || srcChildren == null)
                    return;

                int srcChildIndex = FindChildIndex(srcName, srcChildren, pathComparer);
                if (srcChildIndex == -1)
                    return;

                FsNode srcInfo = srcChildren[srcChildIndex];
                FsNode dstInfo = isMoveOnly ? srcInfo : new FsNode(
                    srcInfo.ReadOnly, srcInfo.IsDir,
                    srcInfo.LastModifiedUtc, dstName, srcInfo.Size,
                    srcInfo.Protection, srcInfo.IsSymlink);

                // A rename within one parent replaces the node at its old index, so the order of
                // the list is kept.
                if (!isParentChange)
                {
                    srcChildren[srcChildIndex] = dstInfo;
                    return;
                }

                // The node leaves the source list before it is appended to the end of the
                // destination list.
                srcChildren.RemoveAt(srcChildIndex);

                List<FsNode> dstChildren;
                if (!mFsNodesCache.TryGetValue(dstParentPath, out dstChildren) || dstChildren == null)
                {
                    // When the destination has no listing, a new one is created holding only the
                    // moved node.
                    dstChildren = new List<FsNode>();
                    mFsNodesCache[dstParentPath] = dstChildren;
                }

                dstChildren.Add(dstInfo);
            }
        }

        void IChangeTrackerFsNodeCache.MovedFsNodesInsideDir(
            string srcPath, string dstPath)
        {
            Queue<string> dirsToCheck = new Queue<string>();
            dirsToCheck.Enqueue(srcPath);

            string currentPath;
            List<FsNode> children;

            lock (mSyncLock)
            {
                while (dirsToCheck.Count > 0)
                {
                    currentPath = dirsToCheck.Dequeue();

                    if (!mFsNodesCache.TryGetValue(currentPath, out children))
                        continue;

                    mFsNodesCache.Remove(currentPath);

                    // The source prefix is swapped for the destination prefix. With srcPath "w/a",
                    // dstPath "w/b" and currentPath "w/a/c", the result is "w/b/c". Child paths
                    // are queued under the old prefix, and their entries are still under those old
                    // keys until they are dequeued.
                    string dstChangedDir = dstPath + currentPath.Substring(srcPath.Length);
                    mFsNodesCache[dstChangedDir] = children;

                    if (children == null)
                        continue;

                    foreach (FsNode child in children)
                    {
                        if (child.IsDir)
                            dirsToCheck.Enqueue(Path.Combine(currentPath, child.Name));
                    }
                }
            }
        }

        void IChangeTrackerFsNodeCache.UpdateDirContent(string dirPath)
        {
            lock (mSyncLock)
            {
                // The wrapped reader is called while the lock is held, so other cache calls wait
                // for the disk read to finish. Its result, null included, replaces any cached
                // listing.
                mFsNodesCache[dirPath] = mFsReader.GetDirectoryChildren(dirPath);
            }
        }

        List<FsNode> IFsNodeReader.GetDirectoryChildren(string directory)
        {
            List<FsNode> children = null;

            lock (mSyncLock)
            {
                // On a hit a copy of the cached list is returned, not the list itself.
                if (mFsNodesCache.TryGetValue(directory, out children))
                    return children == null ? null : new List<FsNode>(children);
            }

            // For an uncached path outside the workspace, the wrapped reader answers instead. For
            // an uncached path inside the workspace, the result is logged and null is returned.
            if (!PathHelper.IsContainedOn(directory, mWkPath))
                return mFsReader.GetDirectoryChildren(directory);

            mLog.DebugFormat(
                "Directory '{0}' is not found on the cache",
                directory);

            return null;
        }

        static int FindChildIndex(
            string name,
            IList<FsNode> children,
            IEqualityComparer<string> pathComparer)
        {
            // A linear scan that returns the first index whose name matches, or -1 when no name
            // matches.
            for (int i = 0; i < children.Count; i++)
            {
                if (!pathComparer.Equals(children[i].Name, name))
                    continue;

                return i;
            }

            return -1;
        }

        static ILog mLog = LogManager.GetLogger("ChangeTrackerService");

        string mWkPath;

        IFsNodeReader mFsReader;

        /// <summary>
        /// Maps a directory path to its children. A key may hold a null list, which reads treat as
        /// null.
        /// </summary>
        Dictionary<string, List<FsNode>> mFsNodesCache;

        /// <summary>
        /// Guards every read and write of mFsNodesCache made in this class.
        /// </summary>
        object mSyncLock = new object();
    }
}
