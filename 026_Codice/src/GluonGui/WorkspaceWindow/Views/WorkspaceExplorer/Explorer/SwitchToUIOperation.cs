/*
 * Switches the workspace to a branch, or to a changeset on a branch, by setting the selector and
 * updating on a background waiter. While the update runs, a timer delegate refreshes the progress
 * display. Both public entry points lead to one Switch method. When the worker finishes, it ends
 * the progress, notifies the status listener, updates incoming changes, refreshes views and runs
 * the end delegate, all before looking at the exception. If the switch succeeded, errors collected
 * in the UpdateProgress can open a report dialog that may start a forced update. Any textual
 * report built from out-of-date items is then appended to the report.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.BaseCommands;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow;
using NewIncomingChangesUpdater = PlasticGui.Gluon.WorkspaceWindow.NewIncomingChangesUpdater;
using Codice.Client.GameUI.Update;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class SwitchToUIOperation
    {
        public static void SwitchToBranch(
            WorkspaceInfo wkInfo,
            string branchName,
            ViewHost viewHost,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateProgress updateProgressNotifier,
            IUpdateReport updateReport,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            // Branch switches pass -1 in place of a changeset id; everything else matches
            // SwitchToChangeset.
            Switch(
                wkInfo,
                branchName,
                /* changesetId */ -1,
                viewHost,
                newIncomingChangesUpdater,
                guiMessage,
                progressControls,
                updateProgressNotifier,
                updateReport,
                workspaceStatusChangeListener,
                beforeStartingOperationDelegate,
                endOperationDelegate);
        }

        public static void SwitchToChangeset(
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            ViewHost viewHost,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateProgress updateProgressNotifier,
            IUpdateReport updateReport,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            Switch(
                wkInfo,
                branchName,
                changesetId,
                viewHost,
                newIncomingChangesUpdater,
                guiMessage,
                progressControls,
                updateProgressNotifier,
                updateReport,
                workspaceStatusChangeListener,
                beforeStartingOperationDelegate,
                endOperationDelegate);
        }

        static void Switch(
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            ViewHost viewHost,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateProgress updateProgressNotifier,
            IUpdateReport updateReport,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            // Runs synchronously on the calling thread before any progress is shown.
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            updateProgressNotifier.ShowNoCancelableProgress();

            // One progress object is shared by three parties. The worker fills it during the
            // update, the timer delegate reads it for display, and the completion delegate reads
            // its error messages.
            UpdateProgress progress = new UpdateProgress();
            // Assigned only by the worker, so it stays null if the switch throws.
            string updateReportString = null;

            // Records the start time that the speed and remaining time calculation in
            // UpdateProgress measures against.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(
                    DateTime.Now);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    updateReportString = Switch(
                        wkInfo, branchName, changesetId, progress);
                },
                /*afterOperationDelegate*/ delegate
                {
                    updateProgressNotifier.EndProgress();
                    workspaceStatusChangeListener.OnWorkspaceStatusChanged();

                    if(newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(DateTime.Now);

                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);

                    // Runs before the exception check, so the end delegate is invoked on both
                    // success and failure.
                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        // On failure, no update report or forced update dialog is shown.
                        ExceptionsHandler.DisplayException(guiMessage, waiter.Exception);
                        return;
                    }

                    ShowUpdateReport(
                        wkInfo, viewHost, guiMessage, progressControls,
                        updateReport, updateReportString, progress, updateProgressNotifier);
                },
                /*timerTimeoutDelegate*/ delegate
                {
                    // Timer callback that runs while the worker is still busy, recomputing
                    // progress figures from the shared progress state.
                    UpdateProgress(
                        wkInfo.ClientPath, progressState, progress, updateProgressNotifier);
                });
        }

        static void ShowUpdateReport(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            string updateReportString,
            UpdateProgress progress,
            IUpdateProgress updateProgressNotifier)
        {
            ShowUpdateReportDialog(
                wkInfo,
                viewHost,
                guiMessage,
                progressControls,
                updateReport,
                progress,
                updateProgressNotifier);

            // The report dialog is handled first. The text report is appended only when the worker
            // produced a non-empty string.
            if (String.IsNullOrEmpty(updateReportString))
                return;

            updateReport.AppendReport(updateReportString);
        }

        static void UpdateProgress(
            string wkPath,
            BuildProgressSpeedAndRemainingTime.ProgressData progressState,
            UpdateProgress progress,
            IUpdateProgress updateProgressNotifier)
        {
            updateProgressNotifier.RefreshProgress(
                progress,
                UpdateProgressDataCalculator.CalculateProgressForWorkspaceUpdate(
                    wkPath,
                    progress,
                    progressState));
        }

        static void ShowUpdateReportDialog(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            UpdateProgress progress,
            IUpdateProgress updateProgressNotifier)
        {
            // Without recorded error messages, no dialog is shown and no forced update can start.
            if (progress.ErrorMessages.Count == 0)
                return;

            UpdateReportResult result = updateReport.ShowUpdateReport(wkInfo, progress.ErrorMessages);
            // A forced update starts only when the user requests one in the report dialog.
            if (!result.IsUpdateForcedRequested())
                return;

            // The forced update reuses the same progress object and notifier as the switch that
            // produced the errors.
            UpdateForcedOperation updateForcedOperation = new UpdateForcedOperation(
                wkInfo,
                viewHost,
                progress,
                progressControls,
                guiMessage,
                updateProgressNotifier,
                updateReport);

            updateForcedOperation.UpdateForced(
                result.UpdateForcedPaths, result.UnaffectedErrors);
        }

        static string Switch(
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            UpdateProgress progress)
        {
            // Sets the selector and updates in one call, filling progress as it goes. The returned
            // out-of-date items per mount are turned into the report string.
            List<OutOfDateItemsByMount> outOfSyncItems = PlasticGui.Plastic.API.SetSelectorAndUpdate(
                wkInfo, branchName, changesetId, progress);
            return UpdateReportBuilder.BuildUpdateWorkspaceReport(outOfSyncItems, wkInfo.ClientPath);
        }
    }
}
