/*
 * Keeps pending merge links per workspace and mount: AddMerge records one link, and GetMerges
 * returns the links stored for that mount.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands.Merge
{
    public interface IStoreMergeLinksToCheckin
    {
        void AddMerge(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            PendingMergeLink merge);

        List<PendingMergeLink> GetMerges(
            WorkspaceInfo wkInfo,
            MountPoint mount);
    }
}
