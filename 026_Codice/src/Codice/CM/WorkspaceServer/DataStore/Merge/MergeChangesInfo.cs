/*
 * Holds one merge's per-item changes for one mount, with changes keyed by item so each item
 * appears once.
 */
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public class MergeChangesInfo
    {
        public MountPointId MountId;
        public PendingMergeLink Merge;
        public IDictionary<object, MergeChange> MergeChanges = new Dictionary<object, MergeChange>();
    }
}
