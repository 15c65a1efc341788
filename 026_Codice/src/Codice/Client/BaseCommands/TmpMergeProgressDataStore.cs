/*
 * Keeps merge progress in memory, one entry per mount point, in a dictionary keyed by MountPoint
 * equality; the workspace info argument is ignored by every method. Saving replaces any earlier
 * entry for the same mount. Reads return null when a mount has no entry. The merge-link listing
 * skips entries that lack a mount or a merge link. Nothing is persisted, so state lasts only as
 * long as this instance.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    internal class TmpMergeProgressDataStore : IStoreMergeProgress
    {
        public MergeProgressInfo ReadMergeProgress(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergeProgressInfo info;

            if (mData.TryGetValue(mount, out info))
                return info;

            return null;
        }

        public void SaveMergeProgress(WorkspaceInfo wkInfo, MergeProgressInfo progress)
        {
            // The key comes from the progress object itself, so saving twice for one mount keeps
            // only the latest.
            mData[progress.Mount] = progress;
        }

        public void CleanMount(WorkspaceInfo wkInfo, MountPoint mount)
        {
            // Removing a mount that has no entry does nothing.
            mData.Remove(mount);
        }

        public PendingMergeLink GetInProgressMergeLink(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergeProgressInfo info;

            if (mData.TryGetValue(mount, out info))
                return info.MergeLink;

            return null;
        }

        public IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(
            WorkspaceInfo wkInfo)
        {
            Dictionary<MountPoint, PendingMergeLink> result =
                new Dictionary<MountPoint, PendingMergeLink>();

            foreach (MergeProgressInfo info in mData.Values)
            {
                if (info == null || info.Mount == null || info.MergeLink == null)
                    continue;

                // Entries without a mount or a merge link are skipped, so the result can be
                // smaller than the stored set.
                result[info.Mount] = info.MergeLink;
            }

            return result;
        }

        Dictionary<MountPoint, MergeProgressInfo> mData =
            new Dictionary<MountPoint, MergeProgressInfo>();
    }
}
