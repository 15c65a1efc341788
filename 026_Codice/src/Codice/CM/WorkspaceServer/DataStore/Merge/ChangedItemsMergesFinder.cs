/*
 * Indexes which pending merge links changed each item, per mount point and per kind of change, so
 * callers can ask which merges modified, added, deleted or moved an item. The constructor walks
 * every MergeChangesInfo once and fills a two-level map from mount id to a MountChangedItemsMerges
 * that holds four item-id maps. MergeChangeTypesOperator expands each change type into one or more
 * MergeChangeType values, and each value picks the map that the merge link is appended to. After
 * construction the four public lookups only read this map, and they return null instead of an
 * empty list when nothing matches.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    class ChangedItemsMergesFinder : IChangedItemsMergesFinder
    {
        /// <summary>
        /// The index is built entirely here and nothing adds to it later, so merges that appear
        /// after construction are never seen.
        /// </summary>
        internal ChangedItemsMergesFinder(List<MergeChangesInfo> mergesChanges)
        {
            FillChangedItemsMerges(mergesChanges);
        }

        /// <summary>
        /// Returns the merges whose changes had a Replaced or Merged type for this item; null means
        /// either the mount is unknown or the item has no entry, and the caller cannot tell which.
        /// </summary>
        public IList<PendingMergeLink> GetMergesForModifiedItem(MountPointId mountId, object itemId)
        {
            MountChangedItemsMerges mountChangedItemsMerges = GetMountChangedItemsMerges(mountId);

            if (mountChangedItemsMerges == null)
                return null;

            return GetMerges(mountChangedItemsMerges.ModifiedItemsMerges, itemId);
        }

        /// <summary>
        /// Copied changes are stored as additions too, so they are returned here along with Added
        /// ones.
        /// </summary>
        public IList<PendingMergeLink> GetMergesForAddedItem(MountPointId mountId, object itemId)
        {
            MountChangedItemsMerges mountChangedItemsMerges = GetMountChangedItemsMerges(mountId);

            if (mountChangedItemsMerges == null)
                return null;

            return GetMerges(mountChangedItemsMerges.AddedItemsMerges, itemId);
        }

        public IList<PendingMergeLink> GetMergesForDeletedItem(MountPointId mountId, object itemId)
        {
            MountChangedItemsMerges mountChangedItemsMerges = GetMountChangedItemsMerges(mountId);

            if (mountChangedItemsMerges == null)
                return null;

            return GetMerges(mountChangedItemsMerges.DeletedItemsMerges, itemId);
        }

        /// <summary>
        /// The moved map also receives any change type that GetItemsMerges does not name
        /// explicitly.
        /// </summary>
        public IList<PendingMergeLink> GetMergesForMovedItem(MountPointId mountId, object itemId)
        {
            MountChangedItemsMerges mountChangedItemsMerges = GetMountChangedItemsMerges(mountId);

            if (mountChangedItemsMerges == null)
                return null;

            return GetMerges(mountChangedItemsMerges.MovedItemsMerges, itemId);
        }

        MountChangedItemsMerges GetMountChangedItemsMerges(MountPointId mountId)
        {
            MountChangedItemsMerges mountChangedItemsMerges;
            if (mChangedItemsMerges.TryGetValue(mountId,
                out mountChangedItemsMerges))
                return mountChangedItemsMerges;

            return null;
        }

        /// <summary>
        /// Item ids are object keys, so a match depends on the Equals and GetHashCode of whatever
        /// id type the caller passes.
        /// </summary>
        static IList<PendingMergeLink> GetMerges(
            Dictionary<object, IList<PendingMergeLink>> itemsMerges, object itemId)
        {
            IList<PendingMergeLink> merges;

            if (itemsMerges.TryGetValue(itemId, out merges))
                return merges;

            return null;
        }

        void FillChangedItemsMerges(List<MergeChangesInfo> mergesChanges)
        {
            MountChangedItemsMerges mountChangedItemsMerges;

            foreach (MergeChangesInfo mountMergeChanges in mergesChanges)
            {
                // The mount entry is created before the change count is checked, so a merge with
                // no changes still registers its mount with four empty maps.
                if (!mChangedItemsMerges.TryGetValue(mountMergeChanges.MountId,
                    out mountChangedItemsMerges))
                {
                    mountChangedItemsMerges = new MountChangedItemsMerges();
                    mChangedItemsMerges.Add(mountMergeChanges.MountId, mountChangedItemsMerges);
                }

                AddMergeChanges(
                    mountMergeChanges.Merge, mountMergeChanges.MergeChanges.Values, mountChangedItemsMerges);
            }
        }

        void AddMergeChanges(
            PendingMergeLink merge,
            ICollection<MergeChange> mergeChanges, 
            MountChangedItemsMerges mountMerges)
        {
            if (mergeChanges.Count == 0)
                return;

            foreach (MergeChange change in mergeChanges)
            {
                // One change can expand to several types; if it expanded to Moved and Merged, the
                // same merge link would be returned by both GetMergesForMovedItem and
                // GetMergesForModifiedItem.
                List<MergeChangeType> mergeChangeTypes =
                    MergeChangeTypesOperator.GetMergeChangeTypes(change.Type);

                foreach (MergeChangeType mergeChangeType in mergeChangeTypes)
                {
                    Dictionary<object, IList<PendingMergeLink>> itemsMerges = GetItemsMerges(
                        mergeChangeType, mountMerges);

                    IList<PendingMergeLink> merges;
                    if (!itemsMerges.TryGetValue(change.Item, out merges))
                    {
                        merges = new List<PendingMergeLink>();
                        itemsMerges.Add(change.Item, merges);
                    }

                    // Links are appended without a duplicate check and in the order of
                    // mergesChanges, so an item reported twice for the same map lists the same
                    // merge twice.
                    merges.Add(merge);
                }
            }
        }

        Dictionary<object, IList<PendingMergeLink>> GetItemsMerges(
            MergeChangeType mergeChangeType,
            MountChangedItemsMerges repMerges)
        {
            // Replaced and Merged go to the modified map, and Copied and Added go to the added
            // map.
            switch (mergeChangeType)
            {
                case MergeChangeType.Replaced:
                case MergeChangeType.Merged:
                    return repMerges.ModifiedItemsMerges;
                case MergeChangeType.Moved:
                    return repMerges.MovedItemsMerges;
                case MergeChangeType.Deleted:
                    return repMerges.DeletedItemsMerges;
                case MergeChangeType.Copied:
                case MergeChangeType.Added:
                    return repMerges.AddedItemsMerges;
            }

            // Any type not named above falls back to the moved map.
            return repMerges.MovedItemsMerges;
        }

        /// <summary>
        /// Holds the four per-kind maps of one mount; each map goes from an item id to the merges,
        /// in input order, that changed that item in that way.
        /// </summary>
        class MountChangedItemsMerges
        {
            internal Dictionary<object, IList<PendingMergeLink>> ModifiedItemsMerges =
                new Dictionary<object, IList<PendingMergeLink>>();
            internal Dictionary<object, IList<PendingMergeLink>> AddedItemsMerges =
                new Dictionary<object, IList<PendingMergeLink>>();
            internal Dictionary<object, IList<PendingMergeLink>> DeletedItemsMerges =
                new Dictionary<object, IList<PendingMergeLink>>();
            internal Dictionary<object, IList<PendingMergeLink>> MovedItemsMerges =
                new Dictionary<object, IList<PendingMergeLink>>();
        }

        /// <summary>
        /// Keyed by mount id; only the constructor writes to it, and every later call only reads
        /// it.
        /// </summary>
        Dictionary<MountPointId, MountChangedItemsMerges> mChangedItemsMerges =
            new Dictionary<MountPointId, MountChangedItemsMerges>();
    }
}
