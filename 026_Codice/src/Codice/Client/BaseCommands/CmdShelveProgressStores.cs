/*
 * In-memory implementations of merge storage interfaces. Each one keeps its data in a dictionary
 * keyed by MountPoint and ignores the WorkspaceInfo argument, so the data lasts only as long as
 * that store instance. One store holds merge progress per mount, one collects pending merge links
 * to check in per mount, and a third implements IWriteMergeChanges.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    internal class ShelveMergeProgressDataStore : IStoreMergeProgress
    {
        public ShelveMergeProgressDataStore()
        {
        }

        public MergeProgressInfo ReadMergeProgress(WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergeProgressInfo info;

            // Returns null when no progress was saved for this mount, or when CleanMount has since
            // removed it.
            if (mData.TryGetValue(mount, out info))
                return info;

            return null;
        }

        public void SaveMergeProgress(WorkspaceInfo wkInfo, MergeProgressInfo progress)
        {
            // Keyed by the mount carried inside progress, so a second save for the same mount
            // replaces the first.
            mData[progress.Mount] = progress;
        }

        public void CleanMount(WorkspaceInfo wkInfo, MountPoint mount)
        {
            mData.Remove(mount);
        }

        public PendingMergeLink GetInProgressMergeLink(WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergeProgressInfo info;
            if (mData.TryGetValue(mount, out info))
                return info.MergeLink;
            return null;
        }

        public IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(WorkspaceInfo wkInfo)
        {
            // Builds a fresh dictionary on each call and skips entries that lack a mount or a
            // merge link, so callers can change the result without touching the store.
            Dictionary<MountPoint, PendingMergeLink> result = new Dictionary<MountPoint, PendingMergeLink>();
            foreach (MergeProgressInfo info in mData.Values)
            {
                if (info == null || info.Mount == null || info.MergeLink == null)
                    continue;

                result[info.Mount] = info.MergeLink;
            }

            return result;
        }

        Dictionary<MountPoint, MergeProgressInfo> mData =
            new Dictionary<MountPoint, MergeProgressInfo>();
    }

    internal class ShelveMergesToCheckinDataStore : IStoreMergeLinksToCheckin
    {
        /// <summary>
        /// Explicit interface member, callable only through IStoreMergeLinksToCheckin. The list for
        /// a mount is created on first use, and a merge that List.Contains already finds is
        /// ignored, so each link is stored once per mount.
        /// </summary>
        void IStoreMergeLinksToCheckin.AddMerge(
            WorkspaceInfo wkInfo, MountPoint mount, PendingMergeLink merge)
        {
            IList<PendingMergeLink> merges;
            if (!mData.TryGetValue(mount, out merges))
            {
                merges = new List<PendingMergeLink>();
                mData.Add(mount, merges);
            }

            if (merges.Contains(merge))
                return;

            merges.Add(merge);
        }

        List<PendingMergeLink> IStoreMergeLinksToCheckin.GetMerges(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            IList<PendingMergeLink> merges;
            if (!mData.TryGetValue(mount, out merges))
                return null;

            // Returns a copy so callers can't change the stored list. Null, not an empty list,
            // means no merge was ever added for this mount.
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

        public IDictionary<MountPoint, IList<PendingMergeLink>> GetMerges(WorkspaceInfo wkInfo)
        {
            // Copies only the outer dictionary. The per-mount lists are the same objects the store
            // keeps, so adding to them changes the store.
            return new Dictionary<MountPoint, IList<PendingMergeLink>>(mData);
        }

        Dictionary<MountPoint, IList<PendingMergeLink>> mData =
            new Dictionary<MountPoint, IList<PendingMergeLink>>();
    }

    internal class ShelveMergeChangesDataStore : IWriteMergeChanges
    {
        public ShelveMergeChangesDataStore()
        {
        }

        public void AddChanges(WorkspaceInfo wkInfo, Codice.Client.Commands.Mount.MountPointId mountId, PendingMergeLink merge, IList<MergeChange> mergeChanges)
        {
        }
    }
}
