/*
 * Applies the loaded/checked choices of a configuration tree to the workspace as a cancelable
 * background job, then reports the result. ApplyConfiguration starts the progress displays and
 * gives a thread waiter three delegates: the work calls model.Update, a progress callback polls
 * the model's update progress, and a completion callback ends progress and then either shows the
 * error or goes on to AfterApplyConfiguration. That step may open an error report, from which the
 * user can start a forced update. It then leaves configuration mode and appends the text report.
 */
using System;
using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    /// <summary>
    /// Holds no state; every collaborator comes in as a parameter.
    /// </summary>
    public static class ApplyConfigurationUIOperation
    {
        public static void ApplyConfiguration(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            ConfigurationTreeModel model,
            IWorkspaceExplorerView workspaceExplorerView,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            // Both progress displays start before the work and are both ended at the top of the
            // completion callback, on the failure path and the success path alike.
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingConfiguration));

            updateProgress.ShowCancelableProgress();

            // Written by the work delegate and read by the completion delegate through the shared
            // closure; it stays null if Update throws, and the error path never reads it.
            string updateReportString = null;

            // Fixes the start time once, so every progress tick measures speed and remaining time
            // from the same origin.
            ProgressData progressState = new ProgressData(DateTime.Now);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(/*threadOperationDelegate*/ delegate
                {
                    updateReportString = model.Update();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();
                    updateProgress.EndProgress();

                    // On failure the model is refreshed before the error is shown. The report
                    // steps and ExitConfigurationMode are skipped, so the view stays in
                    // configuration mode.
                    if (waiter.Exception != null)
                    {
                        model.Refresh(guiHelp, helpPanel);
                        ExceptionsHandler.DisplayException(
                            guiMessage, waiter.Exception);
                        return;
                    }

                    AfterApplyConfiguration(
                        wkInfo,
                        viewHost,
                        model,
                        workspaceExplorerView,
                        progressControls,
                        guiMessage,
                        updateProgress,
                        updateReport,
                        updateReportString);
                },
                /*updateProgressDelegate*/ delegate
                {
                    UpdateProgress(
                        wkInfo.ClientPath,
                        progressState,
                        model,
                        updateProgress,
                        progressControls);
                });
        }

        static void AfterApplyConfiguration(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            ConfigurationTreeModel model,
            IWorkspaceExplorerView workspaceExplorerView,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            string updateReportString)
        {
            // Runs before ExitConfigurationMode, so any forced update the user asks for in the
            // dialog is started while the view is still in configuration mode.
            ShowUpdateReportDialog(
                wkInfo,
                viewHost,
                model,
                progressControls,
                guiMessage,
                updateProgress,
                updateReport);

            workspaceExplorerView.ExitConfigurationMode();

            // A null or empty report from Update adds nothing to the report panel.
            if (string.IsNullOrEmpty(updateReportString))
                return;

            updateReport.AppendReport(updateReportString);
        }

        static void ShowUpdateReportDialog(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            ConfigurationTreeModel model,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport)
        {
            Codice.Client.BaseCommands.UpdateProgress updateProgressData =
                model.GetUpdateProgress();

            // With no recorded errors there is nothing to report and no forced update to offer.
            if (updateProgressData.ErrorMessages.Count == 0)
                return;

            UpdateReportResult updateReportResult =
                updateReport.ShowUpdateReport(wkInfo, updateProgressData.ErrorMessages);

            // The user may close the report without forcing; only an explicit force request goes
            // on.
            if (!updateReportResult.IsUpdateForcedRequested())
                return;

            // The forced update reuses the apply's progress data, including its error list, and is
            // given the paths the user picked plus the errors those paths do not cover.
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
            ConfigurationTreeModel model,
            IUpdateProgress updateProgress,
            IProgressControls progressControls)
        {
            Codice.Client.BaseCommands.UpdateProgress updateProgressData =
                model.GetUpdateProgress();

            // Progress data can be absent on early ticks; such a tick is skipped.
            if (updateProgressData == null)
                return;

            // A cancel request shows a canceling notice, but the bar keeps refreshing on each tick
            // after that.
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
    }
}
