/*
 * Records what a check-in produced: the workspace, the changed tree, the updated workspace tree
 * nodes, the created changesets as strings and the last created id. It also holds child results of
 * the same type, so results nest into a tree.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Commands.CheckIn
{
    public class CheckinResult
    {
        public WorkspaceInfo wkInfo;
        public TreeChangedNode ChangedTree;
        public WorkspaceTreeNode[] WkTreeNodes;
        public List<string> CreatedChangesets;
        public long LastCreatedChangesetId;
        public List<CheckinResult> Children;
        public ClientXlink NewXlinkTarget;
        public RepositorySpec RepSpec;
        public long WorkingBrId;
        public bool AreChangeRequestsApplied;

        public CmException AfterServerCheckInTriggerException = null;
    }
}
