/*
 * Forces an update of paths that a normal update could not touch, in two phases. First, each
 * path's workspace revision is downloaded again on a background waiter, overwriting local changes
 * while cancelable progress is shown. If that succeeds, a modal partial update runs over the same
 * paths. Its errors are merged with the unaffected ones and shown in the update report. From that
 * report the user can start another forced update, which re-enters UpdateForced. The mProgress
 * field is shared between the background download and the progress handler.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using Codice.Client.Common.Threading;


namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class UpdateForcedOperation
    {
        public UpdateForcedOperation(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            UpdateProgress progress,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgress = progress;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
        }

        /// <summary>
        /// Entry point for one forced-update cycle; updateForcedPaths drives both phases and
        /// unaffectedErrors is carried through only to be reported at the end.
        /// </summary>
        public void UpdateForced(
            List<string> updateForcedPaths,
            List<ErrorMessage> unaffectedErrors)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingChangedFiles));

            mUpdateProgress.ShowCancelableProgress();

            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(
                    DateTime.Now);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        UndoChanges(updateForcedPaths);
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        // Progress is ended and hidden before the exception check so the UI is
                        // reset even when the download failed.
                        mUpdateProgress.EndProgress();
                        mProgressControls.HideProgress();

                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                            return;
                        }

                        // The partial update starts only after the local changes were undone
                        // without an exception.
                        PerformUpdate(updateForcedPaths, unaffectedErrors);                    
                    },
                /*progressHandler*/ delegate
                    {
                        // mProgress may still be null or stale until UndoChanges assigns a fresh
                        // instance on the worker thread; a null value skips the refresh.
                        if (mProgress == null)
                            return;

                        UpdateProgressData updateProgressData = UpdateProgressDataCalculator
                            .CalculateProgressForWorkspaceUpdate(mWkInfo.ClientPath, mProgress, progressState);

                        mUpdateProgress.RefreshProgress(mProgress, updateProgressData);
                    });
        }

        /// <summary>
        /// Runs on the worker thread. It replaces mProgress with a new UpdateProgress that the
        /// downloader reports into and the progress handler reads.
        /// </summary>
        void UndoChanges(List<string> updateForcedPaths)
        {
            mProgress = new UpdateProgress();

            IUpdateDownloader downloader = BuildUpdateDownloader
                .ForWorkspace(
                    mWkInfo,
                    CmConnection.Get().GetWorkspaceTreeHandler(),
                    mProgress);

            foreach (string path in updateForcedPaths)
            {
                WorkspaceTreeNode treeNode = PlasticGui.Plastic.API.GetWorkspaceTree(mWkInfo, path);

                // Paths with no workspace tree node or no revision have nothing to restore and are
                // skipped silently.
                if (treeNode == null || treeNode.RevInfo == null)
                    continue;

                downloader.DownloadFile(
                    treeNode.RepSpec,
                    treeNode.RevInfo,
                    path,
                    treeNode.ItemFsProtection,
                    /*addToPendingChanges*/true);
            }

            // Called once after the loop, after every path has been handed to DownloadFile.
            downloader.DownloadPending();
        }

        void PerformUpdate(List<string> updateForcedPaths, List<ErrorMessage> unaffectedErrors)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingSelectedItems));

            // This phase always uses a modal waiter, regardless of how the first phase ran.
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            List<ErrorMessage> updateForcedErrors = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        updateForcedErrors = Plastic.API.PartialUpdate(mWkInfo, updateForcedPaths);
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        mProgressControls.HideProgress();

                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                            return;
                        }

                        // Views refresh only on success; on an exception the handler returns
                        // before reaching them.
                        mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                        mViewHost.RefreshView(ViewType.IncomingChangesView);

                        updateForcedErrors.AddRange(unaffectedErrors);

                        // The report appears only when the partial update or the earlier run left
                        // at least one error.
                        if (updateForcedErrors.Count > 0)
                            DisplayErrorDialog(updateForcedErrors);
                    });
        }

        /// <summary>
        /// Shows the report and, when the user asks for a forced update with something to act on,
        /// starts a new cycle with the paths and errors chosen in the dialog.
        /// </summary>
        void DisplayErrorDialog(List<ErrorMessage> errors)
        {
            UpdateReportResult updateResult = mUpdateReport.ShowUpdateReport(mWkInfo, errors);

            if (!updateResult.IsUpdateForcedRequested())
                return;

            UpdateForced(updateResult.UpdateForcedPaths,
                updateResult.UnaffectedErrors);
        }
            
        readonly WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly IProgressControls mProgressControls;
        readonly IGuiMessage mGuiMessage;
        readonly IUpdateProgress mUpdateProgress;
        readonly IUpdateReport mUpdateReport;

        /// <summary>
        /// Not readonly: the constructor sets it and UndoChanges replaces it on the worker thread.
        /// </summary>
        UpdateProgress mProgress;
    }
}
