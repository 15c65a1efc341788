/*
 * Remembers which diffs the user has already viewed, so the view can tell seen entries from new
 * ones. Each mount point has its own set of keys. Xlink changes are keyed by the xlink GUID and
 * every other diff by the item id of its revision. Add and Contains choose the key in the same
 * way, so a diff that was added is found again later. Clean forgets everything.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ViewedDiffs
    {
        public void Clean()
        {
            mItemIdsByMountPoint.Clear();
            mXlinksGuidsByMountPoint.Clear();
        }

        public void Add(ClientDiffInfo diffInfo)
        {
            // A null diff is ignored here, and Contains reports false for it.
            if (diffInfo == null)
                return;

            // Xlink changes are stored in a separate map, keyed by GUID instead of item id.
            if (diffInfo.DiffWithMount.Difference is DiffXlinkChanged)
            {
                AddXlinkGuid(mXlinksGuidsByMountPoint, diffInfo.DiffWithMount);
                return;
            }

            AddItemId(mItemIdsByMountPoint, diffInfo.DiffWithMount);
        }

        public bool Contains(ClientDiffInfo diffInfo)
        {
            if (diffInfo == null)
                return false;

            if (diffInfo.DiffWithMount.Difference is DiffXlinkChanged)
                return ContainsXlinkGuid(mXlinksGuidsByMountPoint, diffInfo.DiffWithMount);

            // The same item id under two different mount points counts as two separate entries.
            return ContainsItemId(mItemIdsByMountPoint, diffInfo.DiffWithMount);
        }

        static bool ContainsItemId(
            Dictionary<MountPointId, HashSet<long>> itemIdsByMountPoint,
            DiffWithMount diffWithMount)
        {
            HashSet<long> itemIds;
            if (!itemIdsByMountPoint.TryGetValue(diffWithMount.Mount.Id, out itemIds))
                return false;

            // Non-xlink diffs are looked up by their RevInfo item id, so the revision info has to
            // be present.
            return itemIds.Contains(diffWithMount.Difference.RevInfo.ItemId);
        }

        static bool ContainsXlinkGuid(
            Dictionary<MountPointId, HashSet<Guid>> xlinksGuidsByMountPoint,
            DiffWithMount diffWithMount)
        {
            HashSet<Guid> xlinkGuids;
            if (!xlinksGuidsByMountPoint.TryGetValue(diffWithMount.Mount.Id, out xlinkGuids))
                return false;

            return xlinkGuids.Contains(
                ((DiffXlinkChanged)diffWithMount.Difference).Xlink.GUID);
        }

        static void AddItemId(
            Dictionary<MountPointId, HashSet<long>> itemIdsByMountPoint,
            DiffWithMount diffWithMount)
        {
            HashSet<long> itemIds;
            // The set for a mount point is created on its first add. Adding the same id again
            // leaves the set unchanged.
            if (!itemIdsByMountPoint.TryGetValue(diffWithMount.Mount.Id, out itemIds))
            {
                itemIds = new HashSet<long>();
                itemIdsByMountPoint.Add(diffWithMount.Mount.Id, itemIds);
            }

            itemIds.Add(diffWithMount.Difference.RevInfo.ItemId);
        }

        static void AddXlinkGuid(
            Dictionary<MountPointId, HashSet<Guid>> xlinksGuidsByMountPoint,
            DiffWithMount diffWithMount)
        {
            HashSet<Guid> xlinkGuids;
            if (!xlinksGuidsByMountPoint.TryGetValue(diffWithMount.Mount.Id, out xlinkGuids))
            {
                xlinkGuids = new HashSet<Guid>();
                xlinksGuidsByMountPoint.Add(diffWithMount.Mount.Id, xlinkGuids);
            }

            xlinkGuids.Add(((DiffXlinkChanged)diffWithMount.Difference).Xlink.GUID);
        }

        readonly Dictionary<MountPointId, HashSet<long>> mItemIdsByMountPoint =
            new Dictionary<MountPointId, HashSet<long>>();

        readonly Dictionary<MountPointId, HashSet<Guid>> mXlinksGuidsByMountPoint =
            new Dictionary<MountPointId, HashSet<Guid>>();
    }
}
