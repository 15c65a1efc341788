/*
 * Updates the selected paths of a partial workspace on a background waiter while cancelable
 * progress is shown. DoUpdate computes the out-of-date items, keeps only those under the
 * selection, and downloads or merges them. It returns a text report of what stayed un-updated.
 * Errors gathered in mProgress during the run are shown afterwards, and from that report the user
 * can launch an UpdateForcedOperation. mProgress lives only from the start of DoUpdate until
 * AfterUpdate clears it, and the progress handler does nothing outside that window.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Trees;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow.Update;
using IUpdateReport = PlasticGui.Gluon.IUpdateReport;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class UpdateOperation
    {
        public UpdateOperation(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IToolLauncher xMergeLauncher)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
            mXMergeLauncher = xMergeLauncher;
        }

        public void Update(
            List<string> selectedPaths,
            bool isModalOperation)
        {
            // Progress UI goes up before the waiter starts so the first progress tick has
            // something to refresh.
            mUpdateProgress.ShowCancelableProgress();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingWorkspace));

            string updateReport = null;

            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(
                    DateTime.Now);

            IThreadWaiter waiter = isModalOperation ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
                        /*threadOperationDelegate*/ delegate
                            {
                                updateReport = DoUpdate(selectedPaths);
                            },
                        /*afterOperationDelegate*/ delegate
                            {
                                mProgressControls.HideProgress();
                                // Progress teardown and view refresh happen before the exception
                                // check, so both run even when the update failed.
                                mUpdateProgress.EndProgress();

                                mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                                mViewHost.RefreshView(ViewType.IncomingChangesView);

                                if (waiter.Exception != null)
                                {
                                    ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                                    return;
                                }

                                // Runs only when DoUpdate finished without an exception, so
                                // updateReport has been assigned by then.
                                AfterUpdate(updateReport);
                            },
                        /*progressHandler*/ delegate
                            { 
                                // Before DoUpdate creates mProgress, or after AfterUpdate clears
                                // it, there is nothing to report.
                                if (mProgress == null)
                                    return;

                                UpdateProgressData updateProgressData = UpdateProgressDataCalculator
                                    .CalculateProgressForWorkspaceUpdate(mWkInfo.ClientPath, mProgress, progressState);

                                mUpdateProgress.RefreshProgress(mProgress, updateProgressData);
                            });
        }

        /// <summary>
        /// Runs on the worker thread. Every step writes its errors into mProgress.ErrorMessages,
        /// which AfterUpdate later inspects.
        /// </summary>
        string DoUpdate(List<string> selectedPaths)
        {
            mProgress = new UpdateProgress();

            SelectedItemsCache selectedCache = BuildSelectedCache(selectedPaths);

            // The directories loaded in full depend on the workspace mode, and they are then
            // narrowed to those relevant to the selection.
            List<FullyCheckedDirectory> fullyCheckedDirs =
                PartialUpdateCmdImpl.CalculateFullyCheckedDirsBasedOnWkMode(mWkInfo);

            PartialUpdateFilter.FilterFullyCheckedDirectories(fullyCheckedDirs, selectedCache);

            OutOfDateItems outOfDateItems =
                CalculateOutOfDateItems(mWkInfo, mProgress, fullyCheckedDirs);

            IUpdateDownloader downloader = BuildUpdateDownloader
                .ForWorkspace(
                    mWkInfo,
                    CmConnection.Get().GetWorkspaceTreeHandler(),
                    mProgress);

            // Out-of-date items outside the selection are dropped. Problems found while filtering
            // are added to the same error list the update itself fills.
            PartialUpdateFilter.FilterSelectedOutOfDateItems(mWkInfo,
                outOfDateItems, selectedCache, mProgress.ErrorMessages);

            OutOfDateUpdate outOfDateUpdate = new OutOfDateUpdate(
                mWkInfo,
                downloader,
                new PartialUpdateTriggerRunner(),
                mProgress,
                new MergeSolvedFileConflicts(),
                mXMergeLauncher);

            // Run returns the items, grouped by mount, that it could not update; they become the
            // text report.
            List<OutOfDateItemsByMount> nonUpdated = outOfDateUpdate.Run(
                outOfDateItems.GetOutOfDateItemsByMountList(),
                outOfDateItems.GetFileConflicts());

            return UpdateReportBuilder.BuildUpdateWorkspaceReport(
                nonUpdated, mWkInfo.ClientPath);
        }

        /// <summary>
        /// Compares the local tree with the head remote tree, using the internal changed tree to
        /// account for local changes. The remote tree is fetched before the lock is taken. The
        /// reader lock covers loading the local tree and reading the changed tree, and the finally
        /// releases it even when the calculation throws.
        /// </summary>
        OutOfDateItems CalculateOutOfDateItems(
            WorkspaceInfo wkInfo,
            UpdateProgress progress,
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            ConfigurationTreeNode remoteTree =
                TreeLoader.GetHeadConfigurationTree(wkInfo);

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            wkTreeHandler.AcquireReaderLock(wkInfo);
            try
            {
                return OutOfDateCalculator.CalculateOutOfDateItems(
                    LocalConfigurationTreeLoader.GetLocalTree(wkInfo),
                    remoteTree,
                    WorkspaceTreeLoader.UnsafeGetInternalChangedTree(wkInfo),
                    fullyCheckedDirs,
                    progress.ErrorMessages,
                    new OutOfDateCalculator.InvolvedChangedItems(),
                    OutOfDateCalculator.GetOptionsForWorkspace(wkInfo));
            }
            finally
            {
                wkTreeHandler.ReleaseReaderLock(wkInfo);
            }
        }

        /// <summary>
        /// The text report is appended only when non-empty. The error dialog opens only when errors
        /// were recorded. mProgress is cleared on both paths, which stops the progress handler.
        /// </summary>
        void AfterUpdate(string updateReport)
        {
            if (!string.IsNullOrEmpty(updateReport))
            {
                mUpdateReport.AppendReport(updateReport);
            }

            if (mProgress.ErrorMessages.Count == 0)
            {
                mProgress = null;
            }
            else
            {
                // The dialog, and any forced update it starts, receives mProgress before the field
                // is cleared.
                ShowUpdateReportDialog(mProgress.ErrorMessages);
                mProgress = null;
            }
        }

        SelectedItemsCache BuildSelectedCache(List<string> selectedPaths)
        {
            return SelectedItemsCache.Builder.Build(mWkInfo, selectedPaths);
        }

        /// <summary>
        /// Any non-null result starts a forced update; only a null report stops here.
        /// UpdateForcedOperation itself checks IsUpdateForcedRequested on later rounds.
        /// </summary>
        void ShowUpdateReportDialog(List<ErrorMessage> errors)
        {
            UpdateReportResult report = mUpdateReport.ShowUpdateReport(mWkInfo, errors);
            if (report == null)
                return;

            UpdateForcedOperation updateForcedOperation = new UpdateForcedOperation(
                mWkInfo,
                mViewHost,
                mProgress,
                mProgressControls,
                mGuiMessage,
                mUpdateProgress,
                mUpdateReport);

            updateForcedOperation.UpdateForced(report.UpdateForcedPaths, report.UnaffectedErrors);
        }

        /// <summary>
        /// Written on the worker thread in DoUpdate and read by the progress handler; null means no
        /// update is running.
        /// </summary>
        UpdateProgress mProgress;

        readonly IProgressControls mProgressControls;
        readonly IGuiMessage mGuiMessage;
        readonly IUpdateProgress mUpdateProgress;
        readonly IUpdateReport mUpdateReport;
        readonly ViewHost mViewHost;
        readonly WorkspaceInfo mWkInfo;
        readonly IToolLauncher mXMergeLauncher;
    }
}
