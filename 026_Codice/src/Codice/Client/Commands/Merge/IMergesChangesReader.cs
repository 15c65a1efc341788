/*
 * Reads the merge changes stored for a mount point id, and fills merge changes into an array of
 * pending merge links for that mount.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Merge
{
    public interface IMergesChangesReader
    {
        IList<MergeChange> GetMergeChanges(
            MountPointId mountId);

        void FillMergeChanges(
            MountPointId mountId,
            PendingMergeLink[] pendingLinks);
    }
}
