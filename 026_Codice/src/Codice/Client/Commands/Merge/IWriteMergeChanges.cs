/*
 * Writes a list of merge changes for one pending merge link, scoped to a workspace and a mount
 * point id.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Merge
{
    public interface IWriteMergeChanges
    {
        void AddChanges(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            PendingMergeLink merge,
            IList<MergeChange> mergeChanges);
    }
}
