/*
 * Implements IWriteMergeChanges with an AddChanges that keeps nothing, so merge changes passed
 * here are neither stored nor returned later.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    internal class TmpMergeChangesDataStore : IWriteMergeChanges
    {
        public void AddChanges(
            WorkspaceInfo wkInfo, MountPointId mountId,
            PendingMergeLink merge, IList<MergeChange> mergeChanges)
        {
        }
    }
}
