/*
 * Static helpers that use the current CmConnection's workspace tree handler to find a workspace's
 * working branch, repository and loaded changeset. HasOverlappedItems compares the loaded
 * changeset id with the branch head's id and reports true only when the loaded one is strictly
 * lower, that is, the branch has newer changesets. GetWorkingBranch returns null instead of
 * throwing when the workspace has no checkout branch. The other methods treat a null branch as
 * nothing to report.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public static class OverlappedCalculator
    {
        public static bool HasOverlappedItems(
            WorkspaceInfo wkInfo, BranchInfo workingBranchInfo)
        {
            // A null branch, such as GetWorkingBranch returns for a workspace with no checkout
            // branch, leaves no head to compare against, so no overlap is reported.
            if (workingBranchInfo == null)
                return false;

            long loadedChangesetId = GetLoadedChangeset(wkInfo);

            mLog.DebugFormat(
                "HasOverlappedItems:: Loaded (working) changeset is {0}",
                loadedChangesetId);
            mLog.DebugFormat(
                "HasOverlappedItems:: Branch head changeset is {0}",
                workingBranchInfo.Changeset);

            return AreNewerChangesPossible(loadedChangesetId, workingBranchInfo.Changeset);
        }

        public static ChangesetInfo GetLatestChangesetOnWorkingBranch(
            WorkspaceInfo wkInfo,
            BranchInfo workingBranchInfo,
            out RepositoryInfo repInfo)
        {
            // The out parameter must be assigned on every path, so it is set before the early
            // returns; callers get null for both results when either lookup fails.
            repInfo = null;

            if (workingBranchInfo == null)
                return null;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            repInfo = wkTreeHandler.GetRepositoryFromPath(wkInfo.ClientPath);

            if (repInfo == null)
                return null;

            mLog.DebugFormat(
                "GetLastestChangesetOnWorkingBranch:: Going to get changesetInfo for cset {0}@{1}",
                workingBranchInfo.Changeset, repInfo.Server);

            // The item handler is taken for the repository's own server, because the changeset
            // lives there and not necessarily on the default connection.
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            return itemHandler.GetChangesetInfo(repInfo.Id, workingBranchInfo.Changeset);
        }

        public static BranchInfo GetWorkingBranch(string clientPath)
        {
            try
            {
                IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
                BranchInfo workingBranchInfo = wkTreeHandler.TryGetWorkingBranch(clientPath);

                if (workingBranchInfo == null)
                {
                    mLog.DebugFormat(
                        "No working branch found for workspace {0}",
                        clientPath);
                }

                return workingBranchInfo;
            }
            catch (CmException e)
            {
                // Only this key is swallowed; any other CmException is rethrown with its original
                // stack trace.
                if (e.KeyMessage == "NO_CO_BR_FOUND")
                {
                    mLog.Info("No checkout branch exception found when getting the working"
                        + " branch. Probably the workspace is configured to work on a label."+
                        " Ignoring exception.");
                    return null;
                }
                throw;
            }
        }

        public static long GetLoadedChangeset(WorkspaceInfo wkInfo)
        {
            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            // The cast requires the workspace tree handler to also implement
            // IWorkspaceLoadedChangesetFinder; otherwise it throws InvalidCastException.
            IWorkspaceLoadedChangesetFinder handler = (IWorkspaceLoadedChangesetFinder)wkTreeHandler;

            return handler.GetLoadedChangeset(wkInfo);
        }

        /// <summary>
        /// Example: loaded 10 with head 12 gives true; loaded 12 with head 12, or loaded 13 with
        /// head 12, gives false.
        /// </summary>
        static bool AreNewerChangesPossible(long loadedCsetId, long branchHeadCsetId)
        {
            if (loadedCsetId == branchHeadCsetId)
                return false;

            if (loadedCsetId > branchHeadCsetId)
                return false;

            return true;
        }

        static readonly ILog mLog = LogManager.GetLogger("OverlappedCalculator");
    }
}
