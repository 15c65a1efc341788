/*
 * Drives update merges from the GUI. RunFromCheckin asks the user and shows update progress, then
 * runs the update merge in the background. When it succeeds, it refreshes the title and repeats
 * the checkin. An instance covers a separate path: ApplyNewChanges finds the latest changeset on
 * the working branch and opens an overlapped merge view from it. The progress controls for that
 * path are optional and are set after construction.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class UpdateMergeOperation
    {
        internal static void RunFromCheckin(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            MergeSource source,
            MergeResult result,
            CheckinOperation checkinOperation,
            System.Action endOperationDelegate, 
            System.Action successOperationDelegate)
        {
            // Declining the question, or an operation already running, returns before any progress
            // UI is shown or any callback is invoked.
            if (!UserWantsUpdateMerge())
                return;

            mLog.DebugFormat("Starting the update merge operation ...");

            if (window.CheckOperationInProgress())
                return;

            // The same notifier is given to the progress display and to the merge, so progress
            // reported by the merge reaches the window.
            UpdateNotifier notifier = new UpdateNotifier();
            window.ShowUpdateProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingWorkspace),
                notifier);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                delegate
                {
                    Plastic.API.PerformUpdateMerge(wkInfo, source, result, notifier);
                },
                delegate
                {
                    mLog.DebugFormat("Finishing the update merge operation ...");

                    // Update progress ends before the error check, whether or not the merge threw.
                    window.EndUpdateProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    window.UpdateTitle();

                    // The checkin is repeated only after a successful update merge, with the
                    // callbacks the caller passed in.
                    checkinOperation.RepeatCheckin(
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        public UpdateMergeOperation(WorkspaceInfo wkInfo, IViewSwitcher switcher, IMergeViewLauncher mergeViewLauncher)
        {
            mWkInfo = wkInfo;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            // Stays null until SetProgressControls is called. Every use in ApplyNewChanges checks
            // for null first.
            mProgressControls = null;
        }

        public void SetProgressControls(IProgressControls progressControls)
        {
            mProgressControls = progressControls;
        }

        public void ApplyNewChanges()
        {
            if (mProgressControls != null)
            {
                mProgressControls.ShowProgress(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RetrievingNewChanges));
            }

            // Written by the background delegate and read in the completion delegate, which runs
            // after it.
            ChangesetInfo latestChangeset = null;
            RepositoryInfo repInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    BranchInfo branchInfo = OverlappedCalculator.GetWorkingBranch(mWkInfo.ClientPath);
                    latestChangeset = OverlappedCalculator.GetLatestChangesetOnWorkingBranch(
                        mWkInfo, branchInfo, out repInfo);
                },
                delegate
                {
                    if (mProgressControls != null)
                        mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // If either lookup result is null, no merge view opens. A warning is shown
                    // when progress controls are available.
                    if (latestChangeset == null || repInfo == null)
                    {
                        if (mProgressControls != null)
                        {
                            mProgressControls.ShowWarning(
                                PlasticLocalization.GetString(PlasticLocalization.Name.CouldNotLoadNewChanges));
                        }

                        return;
                    }

                    // The overlapped merge starts from the latest changeset on the working branch.
                    mMergeViewLauncher.MergeFrom(latestChangeset, EnumMergeType.OverlappedMerge);
                });
        }

        static bool UserWantsUpdateMerge()
        {
            // Returns the answer to a localized question asking whether to update-merge before the
            // checkin.
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinAutoUpdateMergeRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinAutoUpdateMergeRequestMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinButton));
        }

        WorkspaceInfo mWkInfo;
        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        IProgressControls mProgressControls;

        /// <summary>
        /// One logger shared by all instances, used to trace the start and end of RunFromCheckin.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("plastic");
    }
}
