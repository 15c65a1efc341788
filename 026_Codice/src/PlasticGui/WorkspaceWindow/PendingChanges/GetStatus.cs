/*
 * Fetches a workspace's pending changes through Plastic.API and logs how long each phase took.
 * DefaultOptions supplies a flag set that can be passed to ForWorkspace as options.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class GetStatus
    {
        public static WorkspaceStatusResult ForWorkspace(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions)
        {
            WorkspaceStatusResult result =
                Plastic.API.GetChanges(wkInfo, options, matchingOptions);

            // Logs the total time, then the search, moved-processing, and splitting times. Moved
            // processing is further divided into downloading match candidates and matching. All
            // values are read from result.ExecutionTimes.
            mLog.InfoFormat(
                "Time to retrieve the pending changes: {0} ms " +
                "(searching: {1} ms, processingmoved: {2} (downloading: {3} ms, " +
                "matching: {4} ms), splitting: {5} ms)",
                result.ExecutionTimes.Total,
                result.ExecutionTimes.GettingChanges,
                result.ExecutionTimes.ProcessingMoved,
                result.ExecutionTimes.DownloadingMovedMatchCandidates,
                result.ExecutionTimes.MatchingMoved,
                result.ExecutionTimes.SplittingChanges);

            return result;
        }

        public static WorkspaceStatusOptions DefaultOptions()
        {
            // The four base flags are always set. The user's pending-changes preferences can only
            // add flags through the OR, never remove these four.
            return
                WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindDeleted |
                WorkspaceStatusOptions.FindMoved |
                WorkspaceStatusOptions.SplitModifiedMoved|
                PendingChangesOptions.GetWorkspaceStatusOptions();
        }

        static readonly ILog mLog = LogManager.GetLogger("GetStatus");
    }
}
