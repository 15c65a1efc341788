/*
 * Stores merge progress per workspace and mount. It reads and saves a MergeProgressInfo and cleans
 * a mount's entry. It also returns the in-progress merge link for one mount, or for all of a
 * workspace's mounts as a dictionary keyed by MountPoint.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands.Merge
{
    public interface IStoreMergeProgress
    {
        MergeProgressInfo ReadMergeProgress(
            WorkspaceInfo wkInfo, MountPoint mount);

        void SaveMergeProgress(
            WorkspaceInfo wkInfo,
            MergeProgressInfo progress);

        void CleanMount(
            WorkspaceInfo wkInfo,
            MountPoint mount);

        PendingMergeLink GetInProgressMergeLink(
            WorkspaceInfo wkInfo,
            MountPoint mount);

        IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(
            WorkspaceInfo wkInfo);
    }
}
