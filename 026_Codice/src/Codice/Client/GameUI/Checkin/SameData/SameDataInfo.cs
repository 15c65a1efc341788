/*
 * Collects the changes filtered out as same data, grouped by mount point, and answers check-in
 * queries about them. Each mount gets a MountSameDataInfo that holds three things: the filtered
 * check-in data by item id, the repository paths of filtered files, and the original checked-out
 * revisions to restore. A mount's record is created on first use, with the mount's repository path
 * found by climbing the tree. The filter fills this object through AddFilteredChange, and the
 * cleaner later reads the mounts and file paths from it.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Common.Tree;

using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin.SameData
{
    class SameDataInfo
        : IChangesFinder, ISameDataInfoFiller
    {
        /// <summary>
        /// True once any change was recorded, because a mount record is only created when a change
        /// is added.
        /// </summary>
        public bool HasSameData
        {
            get { return mSameDataInfoByMount.Count > 0; }
        }

        /// <summary>
        /// Records the filtered node. If its checkout must be undone, it also records the revision
        /// the node was checked out from.
        /// </summary>
        public void AddFilteredChange(
            MountPointId mountId, 
            object itemId, 
            TreeChangedNode chg)
        {
            AddFilteredNode(mountId, itemId, chg);

            if (!NeedRestoreCheckoutRevision(itemId, chg))
                return;

            AddOriginalCheckedOutRevision(mountId, chg);
        }

        /// <summary>
        /// Returns null when the mount or item was never filtered. Check-in data that is not a
        /// GameUICheckinItemData was stored as null and also comes back as null.
        /// </summary>
        public GameUICheckinItemData GetCiData(
            MountPointId mountId, object itemId)
        {
            MountSameDataInfo sameDataInfo;
            if (!mSameDataInfoByMount.TryGetValue(mountId, out sameDataInfo))
                return null;

            GameUICheckinItemData filteredCiData;

            if (sameDataInfo.FilteredChanges.TryGetValue(
                    itemId, out filteredCiData))
                    return filteredCiData;

            return null;
        }

        /// <summary>
        /// Here "changed" means the item was filtered as same data within that mount.
        /// </summary>
        public bool IsItemChanged(MountPointId mountId, object itemId)
        {
            MountSameDataInfo sameDataInfo;
            if (!mSameDataInfoByMount.TryGetValue(mountId, out sameDataInfo))
                return false;

            return sameDataInfo.FilteredChanges.ContainsKey(itemId);
        }

        internal List<MountSameDataInfo> GetMountsWithSameData()
        {
            // Returns a new list, so callers can sort it without touching the dictionary.
            return new List<MountSameDataInfo>(mSameDataInfoByMount.Values);
        }

        internal IList<string> GetFilteredCmPaths()
        {
            List<string> cmPaths = new List<string>();

            foreach (MountSameDataInfo mountInfo in mSameDataInfoByMount.Values)
                cmPaths.AddRange(mountInfo.FilteredFilesCmPaths);

            return cmPaths;
        }

        /// <summary>
        /// Only checked-out nodes are restored. For an xlink, the restore happens only when the id
        /// matches the revision's own item id, so the extra GUID-keyed entry made in the parent
        /// mount does not trigger a second restore.
        /// </summary>
        bool NeedRestoreCheckoutRevision(object itemId, TreeChangedNode chg)
        {
            if (!chg.CheckedOut)
                return false;

            // It is not possible to restore a checkout over an xlink.
            // That's why this method assures the RevInfo is from the mount.
            if (!chg.Xlinked)
                return true;

            return chg.RevInfo.ItemId.Equals(itemId);
        }

        void AddFilteredNode(
            MountPointId mountId, object itemId, TreeChangedNode chg)
        {
            MountSameDataInfo sameDataInfo;
            if (!mSameDataInfoByMount.TryGetValue(mountId, out sameDataInfo))
                sameDataInfo = AddSameDataInfo(mountId, chg);

            // Dictionary.Add throws if the same item id is filtered twice within one mount.
            sameDataInfo.FilteredChanges.Add(
                itemId, chg.CheckinData as GameUICheckinItemData);

            // Only files are listed, since these paths later get their read-only attributes
            // restored.
            if (chg.IsDirectory())
                return;

            sameDataInfo.FilteredFilesCmPaths.Add(chg.GetCmPath());
        }

        void AddOriginalCheckedOutRevision(
            MountPointId mountId, TreeChangedNode chg)
        {
            MountSameDataInfo sameDataInfo;
            if (!mSameDataInfoByMount.TryGetValue(mountId, out sameDataInfo))
                sameDataInfo = AddSameDataInfo(mountId, chg);

            // Keyed by the revision's own item id, not by the itemId argument.
            sameDataInfo.OriginalRevisions.UpdateResultRevision(
                chg.RevInfo.ItemId, chg.RevInfo);
        }

        MountSameDataInfo AddSameDataInfo(
            MountPointId mountId, TreeChangedNode chg)
        {
            string mountCmPath = GetMountCmPath(mountId, chg);

            MountSameDataInfo mountSameData = new MountSameDataInfo(mountId, mountCmPath);

            mSameDataInfoByMount.Add(mountId, mountSameData);

            return mountSameData;
        }

        /// <summary>
        /// The root mount maps to "/". Otherwise the method climbs parents until it reaches the
        /// node that is the mount's root, and throws if the node is not under that mount.
        /// </summary>
        string GetMountCmPath(MountPointId mountId, TreeChangedNode chg)
        {
            if (mountId.IsRoot)
                return "/";

            TreeChangedNode originalChg = chg;

            while (chg != null)
            {
                if (TreeChangedMountPointResolver.IsMountPointRoot(mountId, chg))
                    return chg.GetCmPath();

                chg = chg.Parent;
            }

            throw new NotSupportedException(
                string.Format("The node {0} is not under mount {1}",
                    originalChg.GetCmPath(), mountId));
        }

        Dictionary<MountPointId, MountSameDataInfo> mSameDataInfoByMount =
            new Dictionary<MountPointId, MountSameDataInfo>();
    }
}
