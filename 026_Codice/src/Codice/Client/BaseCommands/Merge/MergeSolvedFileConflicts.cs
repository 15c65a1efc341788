/*
 * Tracks, for one merge, which file conflicts have been resolved and the result file written for
 * each, keyed first by mount and then by item id. It also holds the conflict currently being
 * handled. The result map and the current conflict use two separate locks, so reading or setting
 * the current conflict never waits on map operations. Each accessor of the map holds the map's
 * lock for its whole body, so any count or list it returns comes from one consistent state.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeSolvedFileConflicts
    {
        public bool TryGetCurrentConflict(out CurrentConflict currentConflict)
        {
            lock (mLock)
            {
                // The field is read once under the lock, so the returned conflict and the boolean
                // agree even if another thread sets a new conflict at the same time.
                currentConflict = mCurrentConflict;
                return mCurrentConflict != null;
            }
        }

        public void SetCurrentConflict(CurrentConflict currentConflict)
        {
            lock (mLock)
            {
                mCurrentConflict = currentConflict;
            }
        }

        public bool IsResolved(MountPointId mountId, long itemId)
        {
            lock (mResultFilesByMountAndItemId)
            {
                Dictionary<long, string> resultFileByItemId;
                // An unknown mount means nothing under it has been resolved.
                if (!mResultFilesByMountAndItemId.TryGetValue(mountId, out resultFileByItemId))
                    return false;

                return resultFileByItemId.ContainsKey(itemId);
            }
        }

        /// <summary>
        /// Counts under the same lock as the other accessors on the map.
        /// </summary>
        public int GetCount()
        {
            lock (mResultFilesByMountAndItemId)
            {
                // Sums the per-mount maps; for example, two mounts holding 3 and 2 resolved items
                // give 5.
                int count = 0;
                foreach (var mountId in mResultFilesByMountAndItemId.Keys)
                    count += mResultFilesByMountAndItemId[mountId].Count;

                return count;
            }
        }

        public void AddResolveFile(MountPointId mountId, long itemId, string resultFile)
        {
            lock (mResultFilesByMountAndItemId)
            {
                Dictionary<long, string> resultFileByItemId;
                if (!mResultFilesByMountAndItemId.TryGetValue(mountId, out resultFileByItemId))
                {
                    resultFileByItemId = new Dictionary<long, string>();
                    mResultFilesByMountAndItemId.Add(mountId, resultFileByItemId);
                }

                // Dictionary.Add throws for an item id already present under that mount, so each
                // item can be recorded only once.
                resultFileByItemId.Add(itemId, resultFile);
            }
        }

        internal bool TryGetResultFile(MountPointId mountId, long itemId, out string resultFile)
        {
            lock (mResultFilesByMountAndItemId)
            {
                Dictionary<long, string> resultFileByItemId;
                if (!mResultFilesByMountAndItemId.TryGetValue(mountId, out resultFileByItemId))
                {
                    // The out parameter must be assigned on every path, hence null here.
                    resultFile = null;
                    return false;
                }

                return resultFileByItemId.TryGetValue(itemId, out resultFile);
            }
        }

        internal List<string> GetAllFiles()
        {
            lock (mResultFilesByMountAndItemId)
            {
                // A fresh list is built under the lock, so callers can iterate over it without
                // holding the lock.
                var files = new List<string>();
                foreach (var itemToFilePairs in mResultFilesByMountAndItemId.Values)
                    files.AddRange(itemToFilePairs.Values);

                return files;
            }
        }

        object mLock = new object();
        Dictionary<MountPointId, Dictionary<long, string>> mResultFilesByMountAndItemId =
            new Dictionary<MountPointId, Dictionary<long, string>>();

        CurrentConflict mCurrentConflict;

        /// <summary>
        /// An immutable snapshot of the conflict in progress: its mount, its item id and a number
        /// stored as Num.
        /// </summary>
        public class CurrentConflict
        {
            public readonly MountPointId MountId;
            public readonly long ItemId;
            public readonly int Num;

            public CurrentConflict(MountPointId mountId, long itemId, int num)
            {
                MountId = mountId;
                ItemId = itemId;
                Num = num;
            }
        }
    }
}
