/*
 * Opens the incoming-changes merge view for a workspace after recording a feature-use event
 * labelled with where the request came from. Each entry point tracks its own label and then calls
 * the shared helper. The helper resolves the workspace's working branch on a background thread.
 * Once that finishes, it launches an incoming merge from that branch. Only the checkin entry point
 * passes progress controls, so only it shows a retrieving message while the branch is being
 * resolved.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class ShowIncomingChanges
    {
        public static void FromNotificationBar(
            WorkspaceInfo wkInfo,
            IMergeViewLauncher mergeViewLauncher)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo),
                "incoming changes from notification");

            ShowIncomingChangesView(
                wkInfo.ClientPath,
                ShowIncomingChangesFrom.NotificationBar,
                mergeViewLauncher,
                null);
        }

        public static void FromCheckin(
            WorkspaceInfo wkInfo,
            IMergeViewLauncher mergeViewLauncher,
            IProgressControls progressControls)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo),
                "incoming changes from checkin");

            ShowIncomingChangesView(
                wkInfo.ClientPath,
                ShowIncomingChangesFrom.Checkin,
                mergeViewLauncher,
                progressControls);
        }

        internal static void FromUpdate(WorkspaceInfo wkInfo, IMergeViewLauncher mergeViewLauncher)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo),
                "incoming changes from update");

            ShowIncomingChangesView(
                wkInfo.ClientPath,
                ShowIncomingChangesFrom.NotificationBar,
                mergeViewLauncher,
                null);
        }

        static void ShowIncomingChangesView(
            string wkPath,
            ShowIncomingChangesFrom from,
            IMergeViewLauncher mergeViewLauncher,
            IProgressControls progressControls)
        {
            // Progress controls are optional: callers that pass null get no progress message, and
            // there is nothing to hide later.
            if (progressControls != null)
                progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.RetrievingNewChanges));

            // branchInfo is assigned by the worker delegate and read by the after-operation
            // delegate, which the waiter runs once the worker has finished.
            BranchInfo branchInfo = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    branchInfo =
                        OverlappedCalculator.GetWorkingBranch(wkPath);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (progressControls != null)
                        progressControls.HideProgress();

                    // On failure the merge view is not opened.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The source value passed in by the entry point is handed on unchanged to the
                    // merge view launcher.
                    mergeViewLauncher.MergeFrom(
                        branchInfo,
                        EnumMergeType.IncomingMerge,
                        from);
                });
        }
    }
}
