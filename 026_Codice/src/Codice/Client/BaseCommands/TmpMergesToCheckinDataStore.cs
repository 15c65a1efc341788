/*
 * Keeps, in memory, the merge links waiting for checkin, as one list per mount point; the
 * workspace info argument is not used. AddMerge creates the list on first use and ignores a link
 * already present, according to its Equals. Per-mount reads return a copy of the list, while the
 * all-mounts read copies only the dictionary, so its lists are the stored ones.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    internal class TmpMergesToCheckinDataStore : IStoreMergeLinksToCheckin
    {
        void IStoreMergeLinksToCheckin.AddMerge(
            WorkspaceInfo wkInfo, MountPoint mount, PendingMergeLink merge)
        {
            IList<PendingMergeLink> merges;

            if (!mData.TryGetValue(mount, out merges))
            {
                merges = new List<PendingMergeLink>();
                mData.Add(mount, merges);
            }

            // Duplicates are detected with List.Contains, so two links count as the same only if
            // Equals says so.
            if (merges.Contains(merge))
                return;

            merges.Add(merge);
        }

        List<PendingMergeLink> IStoreMergeLinksToCheckin.GetMerges(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            IList<PendingMergeLink> merges;

            // A mount with no merges gives null, not an empty list.
            if (!mData.TryGetValue(mount, out merges))
                return null;

            // Copying keeps callers from altering the stored list.
            return new List<PendingMergeLink>(merges);
        }

        public void CleanMount(WorkspaceInfo wkInfo, MountPoint mount)
        {
            mData.Remove(mount);
        }

        public void CleanAll(WorkspaceInfo wkInfo)
        {
            mData.Clear();
        }

        public IDictionary<MountPoint, IList<PendingMergeLink>> GetMerges(
            WorkspaceInfo wkInfo)
        {
            // Only the dictionary is copied; its lists are the stored instances, so changing them
            // changes the store.
            return new Dictionary<MountPoint, IList<PendingMergeLink>>(mData);
        }

        Dictionary<MountPoint, IList<PendingMergeLink>> mData =
            new Dictionary<MountPoint, IList<PendingMergeLink>>();
    }
}
