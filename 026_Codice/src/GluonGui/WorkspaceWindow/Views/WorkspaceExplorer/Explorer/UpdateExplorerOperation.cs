/*
 * Updates the workspace behind the explorer tree as a cancelable background job, then refreshes
 * the tree and reports the result. The update, the refresh and the progress reading are supplied
 * by the caller through IModelOperations. UpdateExplorerTree starts progress and gives a thread
 * waiter the update, a completion callback and a progress callback. On completion, progress is
 * ended and then either the model is refreshed and the error shown, or AfterUpdate runs.
 * AfterUpdate refreshes, updates the optional mode notification, offers the error report with a
 * forced-update choice, and appends the text report.
 */
using System;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.Gluon;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.Common.Threading;
using static Codice.Client.Common.GuiMessage;
using ProgressData = Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class UpdateExplorerOperation
    {
        #region Public methods

        public static void UpdateExplorerTree(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IModelOperations operations,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            GuiHelpEvents events,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            // Both progress displays start here and are both ended at the top of the completion
            // callback, whether the update failed or not.
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingWorkspace));

            updateProgress.ShowCancelableProgress();

            // Shared by the work and completion delegates through the closure; it stays null if
            // Update throws.
            string updateReportString = null;

            // Fixes the start time once, so each progress tick measures speed and remaining time
            // from the same origin.
            ProgressData progressState = new ProgressData(DateTime.Now);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(/*threadOperationDelegate*/ delegate
                {
                    updateReportString = operations.Update();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();
                    updateProgress.EndProgress();

                    // On failure the model is still refreshed before the error is shown, and every
                    // report step is skipped.
                    if (waiter.Exception != null)
                    {
                        operations.RefreshModel(events, guiHelp, helpPanel);
                        ExceptionsHandler.DisplayException(
                            guiMessage, waiter.Exception);
                        return;
                    }

                    AfterUpdate(
                        wkInfo,
                        viewHost,
                        operations,
                        progressControls,
                        guiMessage,
                        updateProgress,
                        updateReport,
                        updateReportString,
                        events,
                        workspaceModeNotificationUpdater,
                        guiHelp,
                        helpPanel);
                },
                /*updateProgressDelegate*/ delegate
                {
                    UpdateProgress(
                        wkInfo.ClientPath,
                        progressState,
                        operations,
                        updateProgress,
                        progressControls);
                });
        }

        #endregion

        #region Private methods

        static void AfterUpdate(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IModelOperations operations,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            string updateReportString,
            GuiHelpEvents events,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            // Refreshes first, so the tree is current before the notification update and any
            // report dialog.
            operations.RefreshModel(events, guiHelp, helpPanel);

            // The notification updater is optional; a null one is skipped.
            if (workspaceModeNotificationUpdater != null)
                workspaceModeNotificationUpdater.Update();

            // Errors recorded in the progress data open the report dialog, from which the user can
            // start a forced update.
            ShowUpdateReportDialog(
                wkInfo,
                viewHost,
                operations,
                progressControls,
                guiMessage,
                updateProgress,
                updateReport);

            // A null or empty text report adds nothing.
            if (string.IsNullOrEmpty(updateReportString))
                return;

            updateReport.AppendReport(updateReportString);
        }

        static void ShowUpdateReportDialog(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IModelOperations operations,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport)
        {
            Codice.Client.BaseCommands.UpdateProgress updateProgressData =
                operations.GetUpdateProgress();

            // With no recorded errors, no dialog is shown.
            if (updateProgressData.ErrorMessages.Count == 0)
                return;

            UpdateReportResult updateReportResult =
                updateReport.ShowUpdateReport(wkInfo, updateProgressData.ErrorMessages);

            // Goes on only when the user asked in the dialog to force the update.
            if (!updateReportResult.IsUpdateForcedRequested())
                return;

            // The forced update receives the same progress data, the paths the user picked and the
            // errors those paths leave unaffected.
            UpdateForcedOperation updateForcedOperation = new UpdateForcedOperation(
                wkInfo,
                viewHost,
                updateProgressData,
                progressControls,
                guiMessage,
                updateProgress,
                updateReport);

            updateForcedOperation.UpdateForced(
                updateReportResult.UpdateForcedPaths,
                updateReportResult.UnaffectedErrors);
        }

        static void UpdateProgress(
            string wkPath,
            ProgressData progressState,
            IModelOperations operations,
            IUpdateProgress updateProgress,
            IProgressControls progressControls)
        {
            Codice.Client.BaseCommands.UpdateProgress updateProgressData =
                operations.GetUpdateProgress();

            // Progress may not exist yet on early ticks; such a tick is skipped.
            if (updateProgressData == null)
                return;

            // While canceling, a notice is shown, yet the bar keeps refreshing on each tick.
            if (updateProgressData.IsCanceled)
            {
                progressControls.ShowNotification(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Canceling));
            }

            updateProgress.RefreshProgress(
                updateProgressData,
                UpdateProgressDataCalculator.CalculateProgressForWorkspaceUpdate(
                    wkPath, updateProgressData, progressState));
        }

        #endregion

        #region IModelOperations

        /// <summary>
        /// Update runs the update and returns report text, or null or empty for none. RefreshModel
        /// reloads the tree. GetUpdateProgress is polled from the progress callback while Update
        /// runs, where null is tolerated. After a successful Update it must return non-null
        /// progress, because the report step reads its error list directly.
        /// </summary>
        public interface IModelOperations
        {
            void RefreshModel(
                GuiHelpEvents events,
                GuiHelp guiHelp,
                IHelpPanel helpPanel);

            string Update();

            Codice.Client.BaseCommands.UpdateProgress GetUpdateProgress();
        }

        #endregion
    }
}
