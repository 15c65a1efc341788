/*
 * Runs a workspace update from the GUI on a background thread and reacts when it ends. Run clears
 * the merge flag and shows progress; the worker then checks whether the working changeset was
 * deleted while the workspace has changes. In that case no update runs, and afterwards the user is
 * offered the pending changes view. Otherwise a normal or update-to-latest runs with this object
 * as the merge callback. A merge request during the update only sets a flag, and on completion
 * that flag makes the operation show incoming changes instead of the report and view refreshes.
 */
using System;
using System.Collections;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Update
{
    public class UpdateWorkspaceOperation : IRunMergeDuringUpdate
    {
        public enum UpdateType
        {
            Normal,
            UpdateToLatest,
        }

        public UpdateWorkspaceOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IUpdateReport updateReport,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mUpdateReport = updateReport;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
        }

        /// <summary>
        /// The update receives this object as its merge callback. This method only records the
        /// request, and UpdateData acts on it after the worker finishes.
        /// </summary>
        void IRunMergeDuringUpdate.ProcessMerge(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount)
        {
            mPendingProcessMerge = true;
        }

        public void Run(
            UpdateType updateType,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            // Cleared before the in-progress check, so a flag left from an earlier run cannot
            // affect this one.
            mPendingProcessMerge = false;

            if (mWindow.CheckOperationInProgress())
                return;

            mNotifier = new UpdateNotifier();
            mWindow.ShowUpdateProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingWorkspace),
                mNotifier);

            // Both locals are set inside the worker delegate and read by the after-operation
            // delegate once the worker is done.
            bool workspaceChangesetDeletedWithChanges = false;
            IUpdateResult updateResult = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    if (Plastic.API.IsWorkingChangesetDeleted(mWkInfo))
                    {
                        // When the changeset was deleted but there are no changes, the update
                        // still proceeds below.
                        workspaceChangesetDeletedWithChanges = Plastic.API.WorkspaceHasChanges(mWkInfo);
                        if (workspaceChangesetDeletedWithChanges)
                            return;
                    }

                    updateResult = updateType == UpdateType.UpdateToLatest ?
                        Plastic.API.UpdateToLatest(mWkInfo, UpdateFlags.None, this, mNotifier) :
                        Plastic.API.Update(mWkInfo.ClientPath, UpdateFlags.None, this, mNotifier);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Ending progress, the end callback and the mode notification run whether or
                    // not the worker failed; any exception is displayed only after them, and then
                    // nothing else runs.
                    mWindow.EndUpdateProgress();

                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (mWorkspaceModeNotificationUpdater != null)
                        mWorkspaceModeNotificationUpdater.Update();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!workspaceChangesetDeletedWithChanges)
                    {
                        UpdateData(updateResult, successOperationDelegate);
                        return;
                    }

                    // Declining leaves the window as it is; accepting switches to the pending
                    // changes view.
                    if (!GuiMessage.ShowYesNoQuestion(
                            PlasticLocalization.GetString(PlasticLocalization.Name.WorkingChangesetDeletedTitle),
                            PlasticLocalization.GetString(PlasticLocalization.Name.WorkingChangesetDeletedMessage)))
                        return;

                    mSwitcher.ShowPendingChanges();
                });
        }

        /// <summary>
        /// A pending merge shows incoming changes and skips everything else: the report, the title
        /// and view refreshes, the success callback and the incoming-changes update.
        /// </summary>
        void UpdateData(IUpdateResult updateResult, System.Action successOperationDelegate)
        {
            if (mPendingProcessMerge)
            {
                ShowIncomingChanges.FromUpdate(mWkInfo, mMergeViewLauncher);
                return;
            }

            if (HasUpdateResult(updateResult))
                ShowUpdateReport(updateResult.GetMessages());

            mWindow.UpdateTitle();
            mWindow.RefreshView(ViewType.ItemsView);
            mWindow.RefreshView(ViewType.BranchExplorerView);
            mWindow.RefreshView(ViewType.PendingChangesView);

            if (successOperationDelegate != null)
                successOperationDelegate();

            if (mNewIncomingChangesUpdater != null)
                mNewIncomingChangesUpdater.Update(DateTime.Now);
        }

        void ShowUpdateReport(IList reportLines)
        {
            mUpdateReport.Show(mWkInfo, reportLines);
        }

        /// <summary>
        /// A null result or an empty message list counts as nothing to report.
        /// </summary>
        bool HasUpdateResult(IUpdateResult updateResult)
        {
            return updateResult != null && updateResult.GetMessages().Count > 0;
        }

        /// <summary>
        /// Set by ProcessMerge while the update runs and read in UpdateData after it finishes.
        /// </summary>
        bool mPendingProcessMerge;

        IUpdateReport mUpdateReport;
        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        readonly IWorkspaceWindow mWindow;
        readonly WorkspaceInfo mWkInfo;

        UpdateNotifier mNotifier;

        readonly NewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;

        static readonly ILog mLog = LogManager.GetLogger("plastic");
    }
}
