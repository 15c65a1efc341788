/*
 * Decides whether the workspace should report newer changes that affect it. A workspace whose
 * loaded changeset is 0, or that has any pending merge links, never reports them. Otherwise
 * overlapped items report true at once, and FileConflicts.HasConflicts decides the remaining case.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.WorkspaceServer.DataStore.IncomingChanges.StoreIncomingChanges;
using Codice.Client.BaseCommands;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class NewerChangesDetector
    {
        public static bool AreNewerChangesDetected(
            WorkspaceInfo wkInfo,
            BranchInfo workingBranchInfo)
        {
            if (OverlappedCalculator.GetLoadedChangeset(wkInfo) == 0)
                return false;

            if (HasPendingMerges(wkInfo))
                return false;

            if (OverlappedCalculator.HasOverlappedItems(wkInfo, workingBranchInfo))
                return true;

            return FileConflicts.HasConflicts(wkInfo);
        }

        static bool HasPendingMerges(WorkspaceInfo wkInfo)
        {
            IOperationsHandler operationsHandler =
                CmConnection.Get().GetOperationsHandler();

            IDictionary<MountPoint, IList<PendingMergeLink>> allLinks =
                operationsHandler.GetAllPendingMergeLinks(wkInfo);

            // A null dictionary from the handler counts the same as an empty one: no pending
            // merges.
            return allLinks != null && allLinks.Count > 0;
        }
    }
}
