/*
 * Reverts selected workspace items by downloading each item's revision content to its full path.
 * UndoChanges asks the user to confirm, shows progress, and runs the work on a worker thread,
 * modal or not. The work runs inside a locked workspace transaction that commits on success and
 * rolls back on any exception. DoUndoChanges creates the shared UpdateProgress in mProgress,
 * passes each node that has revision info to the downloader, then runs the pending downloads. The
 * progress delegate reads mProgress while this runs. The after-operation delegate ends the
 * progress, refreshes four views, reports per-file errors and clears mProgress.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Update;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class UndoChangesOperation
    {
        public UndoChangesOperation(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            IUpdateProgress updateProgress)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mUpdateProgress = updateProgress;
        }

        /// <summary>
        /// The prompt uses the selection count. A refusal returns before any progress is shown.
        /// </summary>
        public void UndoChanges(
            List<ConfigurationTreeNodeWithFullPath> selectedNodes,
            bool isModal)
        {
            if (!UserWantsUndo(selectedNodes.Count))
                return;

            // Two displays are used: the cancelable update progress, which receives download
            // figures, and the progress controls, which show a fixed message.
            mUpdateProgress.ShowCancelableProgress();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndoingChangedFiles));

            // Start time for the speed and remaining-time figures computed in the progress
            // delegate.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);

            // isModal only chooses between the modal and the plain waiter. The work done is the
            // same.
            IThreadWaiter waiter = isModal ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
                 /*threadOperationDelegate*/ delegate
                 {
                     UndoChangesInWorkspaceTransaction(
                         mWkInfo,
                         TransactionManager.Get(),
                         selectedNodes);
                 },
                 /*afterOperationDelegate*/ delegate
                 {
                     mProgressControls.HideProgress();

                     // On failure both displays end and mProgress is dropped before the exception
                     // is shown. No view is refreshed.
                     if (waiter.Exception != null)
                     {
                         mUpdateProgress.EndProgress();
                         mProgress = null;
                         ExceptionsHandler.DisplayException(
                             waiter.Exception);
                         return;
                     }

                     AfterUndoChanges();
                 },
                 /*updateProgressDelegate*/ delegate
                 {
                     // mProgress is null until DoUndoChanges starts on the worker and again after
                     // the operation ends, so ticks outside that window do nothing.
                     if (mProgress == null)
                         return;

                     mUpdateProgress.RefreshProgress(
                         mProgress,
                         UpdateProgressDataCalculator.CalculateProgressForWorkspaceUpdate(
                             mWkInfo.ClientPath,
                             mProgress,
                             progressState));
                });
        }

        /// <summary>
        /// The lock is taken before the try, so a failed lock has nothing to roll back or unlock.
        /// Any exception from creating, undoing or committing rolls the transaction back and is
        /// rethrown for the waiter to report. Once the lock is held, the unlock runs in every case.
        /// </summary>
        void UndoChangesInWorkspaceTransaction(
            WorkspaceInfo wkInfo,
            ITransactionManager trManager,
            List<ConfigurationTreeNodeWithFullPath> selectedNodes)
        {
            trManager.LockWorkspace(
                wkInfo, LockingOperationType.Undo);

            try
            {
                trManager.CreateWorkspaceTransaction(wkInfo, LockingOperationType.Undo);

                DoUndoChanges(selectedNodes);

                trManager.CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                trManager.RollbackWorkspaceTransaction(wkInfo);

                throw;
            }
            finally
            {
                trManager.UnlockWorkspace(wkInfo);
            }
        }

        void DoUndoChanges(List<ConfigurationTreeNodeWithFullPath> selectedNodes)
        {
            long sizeInBytes = 0;
            int total = 0;

            // Assigned before any download, so the progress delegate can start reporting from this
            // point.
            mProgress = new UpdateProgress();

            IUpdateDownloader updateDownloader =
                BuildUpdateDownloader.ForWorkspace(
                    mWkInfo,
                    CmConnection.Get().GetWorkspaceTreeHandler(),
                    mProgress);

            foreach (ConfigurationTreeNodeWithFullPath node in selectedNodes)
            {
                // Nodes without revision info are skipped and left out of the totals. Nodes of 10
                // and 20 bytes plus one without revision info give totals of 30 bytes and 2 files.
                if (node.Node.RevInfo == null)
                    continue;

                total++;
                sizeInBytes += node.Node.RevInfo.Size;

                updateDownloader.DownloadFile(
                    node.Node.RepSpec,
                    node.Node.RevInfo,
                    node.FullPath,
                    node.Node.ItemFsProtection,
                    true);
            }

            // The totals are set only after every node has been passed to the downloader, just
            // before DownloadPending runs.
            mProgress.SetTotals(sizeInBytes, total, 0);

            updateDownloader.DownloadPending();
        }

        void AfterUndoChanges()
        {
            mUpdateProgress.EndProgress();

            mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
            mViewHost.RefreshView(ViewType.CheckinView);
            mViewHost.RefreshView(ViewType.IncomingChangesView);
            mViewHost.RefreshView(ViewType.SearchView);

            // Per-file errors collected in the progress are shown together in one message after
            // the views refresh.
            if (mProgress.ErrorMessages.Count != 0)
            {
                GuiMessage.ShowError(
                    GetUndoChangesErrorMessage(mProgress.ErrorMessages));
            }

            mProgress = null;
        }

        /// <summary>
        /// Builds one message: the localized heading, then one line per error in the form " 'path'
        /// - error".
        /// </summary>
        string GetUndoChangesErrorMessage(List<ErrorMessage> errors)
        {
            string message = PlasticLocalization.GetString(
                PlasticLocalization.Name.UndoingChangedFilesError);

            foreach (ErrorMessage error in errors)
            {
                message += Environment.NewLine + string.Format(
                    " '{0}' - {1}", error.Path, error.Error);
            }

            return message;
        }

        static bool UserWantsUndo(int elementsCount)
        {
            // A count of exactly one uses the singular message. Any other count uses the plural
            // message with the number.
            return GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                elementsCount == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessageSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessagePlural, elementsCount));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly IUpdateProgress mUpdateProgress;
        readonly IProgressControls mProgressControls;
        /// <summary>
        /// Written on the worker thread and read by the UI delegates. It is null whenever no undo
        /// is running.
        /// </summary>
        UpdateProgress mProgress;
    }
}
