using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;

namespace Codice.Client.BaseCommands.Changelist
{
    /// <summary>
    /// Sorts the workspace's pending changes into changelists. A changelist stores the item ids
    /// of its changes per mount point, so a change is placed by its mount point and item id:
    /// - in the user-defined changelist whose stored ids hold it (the first one, in stored
    ///   order, if two do);
    /// - else, when the item has pending merge links (it was changed by a merge), in the built-in
    ///   Merge changelist;
    /// - else, and always for private items, which have no item id, in the Default changelist.
    /// (Items added in the workspace count by their local, negative, item id.)
    /// The result is the Default changelist, then the Merge one when it holds any change, then the
    /// user-defined ones in stored order. A user-defined changelist left empty is kept when it is
    /// persistent or still new (it never held a change); a non-persistent one that held changes
    /// and holds none now is dropped, as its changes were checked in or undone.
    /// </summary>
    public class ChangeListBuilder
    {
        public ChangeListBuilder(IChangedItemsMergesFinder mergesFinder)
        {
            mMergesFinder = mergesFinder;
        }

        public List<ChangeList> BuildChangeLists(
            IList<ChangeInfo> changes, ChangeListStorage storage)
        {
            List<ChangeListStoreInfo> storedChangeLists = storage.LoadChangelists();

            List<KeyValuePair<ChangeListStoreInfo, ChangeList>> userDefined =
                new List<KeyValuePair<ChangeListStoreInfo, ChangeList>>();

            foreach (ChangeListStoreInfo stored in storedChangeLists)
            {
                if (stored.ChangeListInfo.Type != ChangeListType.UserDefined)
                    continue;

                userDefined.Add(new KeyValuePair<ChangeListStoreInfo, ChangeList>(
                    stored, new ChangeList(stored.ChangeListInfo)));
            }

            ChangeList defaultChangeList = new ChangeList(
                BuildBuiltInInfo(ChangeListConstants.DEFAULT_CHANGELIST_NAME, ChangeListType.Default));
            ChangeList mergeChangeList = new ChangeList(
                BuildBuiltInInfo(ChangeListConstants.MERGE_CHANGELIST_NAME, ChangeListType.Merge));

            foreach (ChangeInfo change in changes)
            {
                ChangeList target = FindUserDefinedChangeList(change, userDefined);

                if (target == null)
                    target = HasPendingMerges(change) ? mergeChangeList : defaultChangeList;

                target.Changes.Add(change);
            }

            List<ChangeList> result = new List<ChangeList>();
            result.Add(defaultChangeList);

            if (mergeChangeList.Changes.Count > 0)
                result.Add(mergeChangeList);

            foreach (KeyValuePair<ChangeListStoreInfo, ChangeList> pair in userDefined)
            {
                if (IsStale(pair.Key, pair.Value))
                    continue;

                result.Add(pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Adds the change's item id to the rack of its mount point, creating the rack when the
        /// list has none for it yet. Changes without an item id (privates) or without a mount are
        /// not added, nor is an id the rack already holds.
        /// </summary>
        public static void AddToMountPointChanges(
            ChangeInfo change, List<MountPointRack> mountPointChanges)
        {
            MountPointId mountId;
            long itemId;
            if (!TryGetKey(change, out mountId, out itemId))
                return;

            AddToMountPointChanges(mountId, itemId, mountPointChanges);
        }

        internal static void AddToMountPointChanges(
            MountPointId mountId, long itemId, List<MountPointRack> mountPointChanges)
        {
            MountPointRack rack = FindRack(mountId, mountPointChanges);

            if (rack == null)
            {
                rack = new MountPointRack(mountId);
                mountPointChanges.Add(rack);
            }

            if (!rack.Ids.Contains(itemId))
                rack.Ids.Add(itemId);
        }

        /// <summary>
        /// The record to store for a changelist: its info and the ids of the changes it holds now.
        /// It stays marked new while it holds none.
        /// </summary>
        public static ChangeListStoreInfo CreateChangeListStorageInfo(ChangeList changeList)
        {
            ChangeListStoreInfo result = new ChangeListStoreInfo();
            result.ChangeListInfo = changeList.ChangeListInfo;
            result.PerMountPointChanges = new List<MountPointRack>();

            foreach (ChangeInfo change in changeList.Changes)
                AddToMountPointChanges(change, result.PerMountPointChanges);

            result.IsNew = result.PerMountPointChanges.Count == 0;
            return result;
        }

        internal static bool Contains(
            List<MountPointRack> mountPointChanges, MountPointId mountId, long itemId)
        {
            if (mountPointChanges == null)
                return false;

            MountPointRack rack = FindRack(mountId, mountPointChanges);
            return rack != null && rack.Ids.Contains(itemId);
        }

        static ChangeList FindUserDefinedChangeList(
            ChangeInfo change,
            List<KeyValuePair<ChangeListStoreInfo, ChangeList>> userDefined)
        {
            MountPointId mountId;
            long itemId;
            if (!TryGetKey(change, out mountId, out itemId))
                return null;

            foreach (KeyValuePair<ChangeListStoreInfo, ChangeList> pair in userDefined)
            {
                if (Contains(pair.Key.PerMountPointChanges, mountId, itemId))
                    return pair.Value;
            }

            return null;
        }

        bool HasPendingMerges(ChangeInfo change)
        {
            if (mMergesFinder == null)
                return false;

            MountPointId mountId;
            long itemId;
            if (!TryGetKey(change, out mountId, out itemId))
                return false;

            IList<Codice.CM.Common.Merge.PendingMergeLink> merges;

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Added))
                merges = mMergesFinder.GetMergesForAddedItem(mountId, itemId);
            else if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Deleted))
                merges = mMergesFinder.GetMergesForDeletedItem(mountId, itemId);
            else if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Moved))
                merges = mMergesFinder.GetMergesForMovedItem(mountId, itemId);
            else
                merges = mMergesFinder.GetMergesForModifiedItem(mountId, itemId);

            return merges != null && merges.Count > 0;
        }

        static bool IsStale(ChangeListStoreInfo stored, ChangeList changeList)
        {
            if (changeList.Changes.Count > 0)
                return false;

            if (changeList.ChangeListInfo.IsPersistent)
                return false;

            return !stored.IsNew;
        }

        static bool TryGetKey(ChangeInfo change, out MountPointId mountId, out long itemId)
        {
            mountId = null;
            itemId = -1;

            if (change == null || change.RevInfo == null || change.Mount == null ||
                change.Mount.Mount == null)
                return false;

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Private))
                return false;

            // Items added in the workspace have local (negative) ids; only NullId means none.
            mountId = change.Mount.Mount.Id;
            itemId = change.RevInfo.ItemId;
            return mountId != null && itemId != Codice.CM.Common.Constants.NullId;
        }

        static MountPointRack FindRack(MountPointId mountId, List<MountPointRack> racks)
        {
            foreach (MountPointRack rack in racks)
            {
                if (mountId.Equals(rack.MountId))
                    return rack;
            }

            return null;
        }

        static ChangeListInfo BuildBuiltInInfo(string name, ChangeListType type)
        {
            ChangeListInfo result = new ChangeListInfo();
            result.Name = name;
            result.Description = string.Empty;
            result.IsPersistent = true;
            result.Type = type;
            return result;
        }

        readonly IChangedItemsMergesFinder mMergesFinder;
    }
}
