/*
 * Collects the changes an update would bring, grouped into one bucket per mount point, plus a
 * separate list of file conflicts, and returns them in display order. Every Add call goes through
 * GetOutOfDateItemsByMount, which creates a mount's bucket the first time anything is recorded for
 * it, even when only the added-mount flag is set. GetOutOfDateItemsByMountList puts existing
 * mounts first in reversed sorter order and added mounts after them in sorter order. It then drops
 * buckets whose change lists are all empty. RemoveChanged prunes changed entries after they have
 * been recorded.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.GameUI.Update
{
    public class OutOfDateItems
    {
        /// <summary>
        /// Any file conflict is enough to count as out of date. Otherwise a bucket counts only if
        /// one of its four change lists is non-empty, so a mount that is only flagged as added does
        /// not count.
        /// </summary>
        public bool HasOutOfDateItems()
        {
            if (mFileConflicts.Count > 0)
                return true;

            foreach (OutOfDateItemsByMount item in mMounts.Values)
            {
                if (item.HasChanges())
                    return true;
            }

            return false;
        }

        public bool HasConflicts()
        {
            return mFileConflicts.Count > 0;
        }

        /// <summary>
        /// Returns the live list, so callers that change it also change this object's state.
        /// </summary>
        public List<GluonFileConflict> GetFileConflicts()
        {
            return mFileConflicts;
        }

        public List<OutOfDateItemsByMount> GetOutOfDateItemsByMountList()
        {
            // Each key is either an added mount or not, so it lands in exactly one of the two
            // halves and the capacity mMounts.Count is exact.
            List<MountPointWithPath> mountsSorted = new List<MountPointWithPath>(mMounts.Count);
            mountsSorted.AddRange(GetSortedExistingMounts(mMounts));
            mountsSorted.AddRange(GetSortedNewMounts(mMounts));

            List<OutOfDateItemsByMount> result =
                new List<OutOfDateItemsByMount>(mMounts.Count);
            foreach (MountPointWithPath mount in mountsSorted)
            {
                // Cannot miss, because the keys in mountsSorted were taken from this same
                // dictionary.
                OutOfDateItemsByMount item = mMounts[mount];

                // A bucket that only has IsAddedMount set and no change entries is left out here.
                if (!item.HasChanges())
                    continue;

                result.Add(item);
            }

            return result;
        }

        public void AddChanged(MountPointWithPath mount, DiffChanged changed)
        {
            GetOutOfDateItemsByMount(mount).Changed.Add(changed);
        }

        public void AddAdded(MountPointWithPath mount, DiffChanged added)
        {
            GetOutOfDateItemsByMount(mount).Added.Add(added);
        }

        public void AddDeleted(MountPointWithPath mount, DiffChanged deleted)
        {
            GetOutOfDateItemsByMount(mount).Deleted.Add(deleted);
        }

        public void AddMoved(MountPointWithPath mount, DiffMoved moved)
        {
            GetOutOfDateItemsByMount(mount).Moved.Add(moved);
        }

        /// <summary>
        /// The flag decides which sorted group the mount falls into in
        /// GetOutOfDateItemsByMountList.
        /// </summary>
        public void AddAddedMount(MountPointWithPath mount)
        {
            GetOutOfDateItemsByMount(mount).IsAddedMount = true;
        }

        /// <summary>
        /// Conflicts are kept outside the per-mount buckets, so they never appear in
        /// GetOutOfDateItemsByMountList.
        /// </summary>
        public void AddFileConflict(
            MountPointWithPath mount, RevisionInfo headRev, RevisionInfo baseRev, string cmPath)
        {
            mFileConflicts.Add(new GluonFileConflict(mount, headRev, baseRev, cmPath));
        }

        /// <summary>
        /// Matches buckets by mount Id rather than by dictionary key, so every bucket whose mount
        /// has that Id is scanned, and every Changed entry with an equal ItemId is removed.
        /// </summary>
        public void RemoveChanged(MountPointId mountId, object itemId)
        {
            foreach (OutOfDateItemsByMount item in mMounts.Values)
            {
                if (!item.Mount.Id.Equals(mountId))
                    continue;

                // Iterates backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = item.Changed.Count - 1; i >= 0; i--)
                {
                    if (!item.Changed[i].ItemId.Equals(itemId))
                        continue;

                    item.Changed.RemoveAt(i);
                }
            }
        }

        static IEnumerable<MountPointWithPath> GetSortedNewMounts(
            Dictionary<MountPointWithPath, OutOfDateItemsByMount> mounts)
        {
            List<MountPointWithPath> newMounts = new List<MountPointWithPath>();

            foreach (KeyValuePair<MountPointWithPath, OutOfDateItemsByMount> mountItem in mounts)
            {
                if (!mountItem.Value.IsAddedMount)
                    continue;

                newMounts.Add(mountItem.Key);
            }

            // Zero or one entries need no sorting.
            if (newMounts.Count <= 1)
                return newMounts;

            newMounts.Sort(
                new MountPointCmPathComparer(PathHelper.GetPathSorter()));

            return newMounts;
        }

        static IEnumerable<MountPointWithPath> GetSortedExistingMounts(
            Dictionary<MountPointWithPath, OutOfDateItemsByMount> mounts)
        {
            List<MountPointWithPath> newMounts = new List<MountPointWithPath>();

            foreach (KeyValuePair<MountPointWithPath, OutOfDateItemsByMount> mountItem in mounts)
            {
                if (mountItem.Value.IsAddedMount)
                    continue;

                newMounts.Add(mountItem.Key);
            }

            if (newMounts.Count <= 1)
                return newMounts;

            newMounts.Sort(
                new MountPointCmPathComparer(PathHelper.GetPathSorter()));

            // Existing mounts come out in descending sorter order. New mounts in
            // GetSortedNewMounts are not reversed and stay ascending.
            newMounts.Reverse();
            return newMounts;
        }

        /// <summary>
        /// Get-or-create: the first access for a mount adds an empty bucket that points back at
        /// that mount.
        /// </summary>
        OutOfDateItemsByMount GetOutOfDateItemsByMount(MountPointWithPath mount)
        {
            OutOfDateItemsByMount result;

            if (mMounts.TryGetValue(mount, out result))
                return result;

            result = new OutOfDateItemsByMount();
            result.Mount = mount;

            mMounts.Add(mount, result);
            return result;
        }

        Dictionary<MountPointWithPath, OutOfDateItemsByMount> mMounts =
            new Dictionary<MountPointWithPath, OutOfDateItemsByMount>();

        List<GluonFileConflict> mFileConflicts = new List<GluonFileConflict>();
    }

    /// <summary>
    /// Holds one mount's pending changes, split by kind.
    /// </summary>
    public class OutOfDateItemsByMount
    {
        public MountPointWithPath Mount;

        public List<DiffChanged> Changed = new List<DiffChanged>();
        public List<DiffChanged> Deleted = new List<DiffChanged>();
        public List<DiffChanged> Added = new List<DiffChanged>();
        public List<DiffMoved> Moved = new List<DiffMoved>();

        public bool IsAddedMount = false;

        /// <summary>
        /// IsAddedMount is not checked here, only whether the lists contain entries.
        /// </summary>
        internal bool HasChanges()
        {
            return Changed.Count != 0 || Deleted.Count != 0 || Added.Count != 0 ||
                Moved.Count != 0;
        }
    }
}
