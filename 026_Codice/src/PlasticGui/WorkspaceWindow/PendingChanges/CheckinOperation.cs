/*
 * Runs a checkin from the pending-changes view as a chain of background steps, each started from
 * the completion callback of the one before it. Checkin searches for dependencies and adds them,
 * CheckinWithLocalChanges applies local changes to get the paths, and PerformCheckin runs the
 * server checkin, then refreshes views, saves the comment and reports issue-tracker warnings.
 * CheckinToADifferentBranch first moves the checkout to another branch and can then enter the same
 * chain. A failed step displays its exception and stops the chain. The inputs of the latest run
 * stay in fields so RepeatCheckin can resubmit them, and InitializeVars clears the per-run results
 * before each run.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticGui.WorkspaceWindow.CodeReview;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// A null instance means no task linking. In that case RunCheckin skips MarkTaskAsOpen, and
    /// GetIssueTrackerExtension looks up an extension from the repository instead.
    /// </summary>
    public class TaskToBeLinkedData
    {
        internal IssueTrackerExtension IssueTrackerExtension;
        internal List<PlasticTask> LinkedTasks;
        internal List<string> MarkAsOpenTasks;
        internal string IssueTrackerUser;

        public TaskToBeLinkedData(
            IssueTrackerExtension issueTrackerExtension,
            List<PlasticTask> linkedTasks,
            List<string> markAsOpenTasks,
            string issueTrackerUser)
        {
            IssueTrackerExtension = issueTrackerExtension;
            LinkedTasks = linkedTasks;
            MarkAsOpenTasks = markAsOpenTasks;
            IssueTrackerUser = issueTrackerUser;
        }
    }

    public class CheckinOperation
    {
        /// <summary>
        /// Set only when RunCheckin catches a merge-needed exception on the workspace root mount.
        /// InitializeVars sets it back to null at the start of every run.
        /// </summary>
        internal ChangesetInfo MergeSrcChangeset { get { return mMergeSrcChangeset; } }
        /// <summary>
        /// Set when the server rejects a partial checkin. It is reset at the start of each
        /// PerformCheckin run or by ClearHasAllMergeChangesRequiredError.
        /// </summary>
        internal bool HasAllMergeChangesRequiredError { get { return mbHasAllMergeChangesRequiredError; } }

        public CheckinOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IPendingChangesView view,
            IProgressControls progressControls,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mView = view;
            mProgressControls = progressControls;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            // Created once per operation, so every Checkin call on this instance shares the same
            // dependencies handler.
            mDependenciesHandler = new DependenciesHandler(
                mWkInfo, mView, new CheckinChangesDependenciesChecker());
        }

        internal void ClearHasAllMergeChangesRequiredError()
        {
            mbHasAllMergeChangesRequiredError = false;
        }

        /// <summary>
        /// First step of the chain. progressText is captured by both the worker delegate and the
        /// progress delegate. The worker switches it to the applying-dependencies text after the
        /// search, so later progress ticks show the new phase.
        /// </summary>
        internal void Checkin(
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            bool bShowIncomingChanges = false;
            string progressText = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchingDependencies);

            mProgressControls.ShowProgress(progressText);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // While incoming changes are in progress, the worker stops before touching
                    // dependencies. The flag then tells the completion callback to open incoming
                    // changes instead of checking in.
                    if (Plastic.API.IsIncomingChangesInProgress(mWkInfo))
                    {
                        bShowIncomingChanges = true;
                        return;
                    }

                    mDependenciesHandler.SearchDependencies(
                        changesToCheckin, dependenciesCandidates);

                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ApplyingDependencies);

                    // Operates on changesToCheckin, the same list that is handed on to
                    // CheckinWithLocalChanges afterwards.
                    mDependenciesHandler.AddDependenciesToSelectedItems(changesToCheckin);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.HideProgress();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        // After a failure the pending-changes view is refreshed, so it reflects
                        // the workspace as the failed step left it.
                        mWindow.RefreshView(ViewType.PendingChangesView);
                        return;
                    }

                    if (bShowIncomingChanges)
                    {
                        mProgressControls.HideProgress();
                        ShowIncomingChanges.FromCheckin(
                            mWkInfo, mMergeViewLauncher, mProgressControls);
                        return;
                    }

                    CheckinWithLocalChanges(
                        changesToCheckin, comment, taskToBeLinkedData,
                        endOperationDelegate, successOperationDelegate);
                },
                /*updateProgressDelegate*/ delegate
                {
                    mProgressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Moves the checkout to targetBranch and switches the workspace to it on a worker thread.
        /// With MoveAndCheckin it then runs the full Checkin chain. Otherwise it only refreshes the
        /// views affected by the branch switch. Progress is hidden before Checkin shows its own.
        /// </summary>
        internal void CheckinToADifferentBranch(
            MoveChangesMode moveChangesMode,
            BranchInfo targetBranch,
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MovingChangesToTargetBranch));

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    MoveChangesToTargetBranch(mWkInfo, targetBranch);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (moveChangesMode == MoveChangesMode.MoveAndCheckin)
                    {
                        Checkin(
                            changesToCheckin, dependenciesCandidates,
                            comment, taskToBeLinkedData,
                            endOperationDelegate, successOperationDelegate);
                        return;
                    }

                    mWindow.RefreshView(ViewType.PendingChangesView);
                    mWindow.RefreshView(ViewType.BranchesView);
                    mWindow.RefreshView(ViewType.BranchExplorerView);
                    mWindow.RefreshView(ViewType.HistoryView);
                    mWindow.RefreshView(ViewType.ItemsView);
                    mWindow.RefreshView(ViewType.LocksView);
                });
        }

        /// <summary>
        /// Second step of the chain. The applier runs on the worker, and its paths cross back to
        /// the callback through a ThreadSafeValue because they are written on one thread and read
        /// on another.
        /// </summary>
        void CheckinWithLocalChanges(
            List<ChangeInfo> selectedItems,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ApplyLocalChanges));

            var pathsToCi = new ThreadSafeValue<string[]>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    LocalChangesApplierResult result =
                        LocalChangesApplier.ApplyLocalChanges(
                            mWkInfo,
                            selectedItems,
                            LocalChangesApplier.Operation.Checkin);

                    // A null applier result is carried as null and becomes an empty path list in
                    // the callback.
                    pathsToCi.Value = result == null ?
                        null :
                        result.PendingChangesPaths.ToArray();
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.HideProgress();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        mWindow.RefreshView(ViewType.PendingChangesView);
                        return;
                    }

                    // Example: when the applier returned null, paths stays empty, and RunCheckin
                    // then checks in the workspace root (ClientPath).
                    var paths = new List<string>();

                    if (pathsToCi.Value != null)
                        paths.AddRange(pathsToCi.Value);

                    PerformCheckin(
                        selectedItems, paths, comment, taskToBeLinkedData,
                        endOperationDelegate, successOperationDelegate);
                });
        }

        /// <summary>
        /// Last step. It stores its inputs in fields for RepeatCheckin, clears per-run state, and
        /// runs RunCheckin on a worker while the progress delegate polls UpdateProgress. In the
        /// completion callback, Finish runs before the error check, so the checkin progress ends
        /// and views refresh even when the checkin failed.
        /// </summary>
        void PerformCheckin(
            List<ChangeInfo> changesToCheckin,
            List<string> pathsToProceed,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            // When another operation is in progress, this returns after hiding progress. The
            // stored inputs keep their previous values, and neither delegate is called.
            if (mWindow.CheckOperationInProgress())
            {
                mProgressControls.HideProgress();
                return;
            }

            mLog.DebugFormat("Starting the checkin operation ...");

            // A null change list is replaced by an empty one, so Finish can pass it to
            // CleanCheckedElements.
            mChangesToCheckin = changesToCheckin != null ?
                changesToCheckin :
                new List<ChangeInfo>();

            mPathsToProceed = pathsToProceed;
            mComment = comment;
            mTaskToBeLinkedData = taskToBeLinkedData;

            InitializeVars();

            // Records the start time. The same object goes to RefreshCheckinProgress on every
            // progress tick.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState = new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);
            mWindow.ShowCheckinProgress();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Checkin));

            string defaultComment = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    RunCheckin();
                    // The default comment header is read on the worker after the checkin, and the
                    // view gets it only on the success path.
                    defaultComment = GetDefaultComment.GetHeaderStr(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();
                    Finish(endOperationDelegate);

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // A merge-needed result arrives as a flag, not as an exception, because
                    // RunCheckin caught it. The comment is not saved and the success delegate is
                    // not called.
                    if (mbIsMergeNeeded)
                    {
                        ShowIncomingChanges.FromCheckin(
                            mWkInfo, mMergeViewLauncher, mProgressControls);
                        return;
                    }

                    if (successOperationDelegate != null)
                        successOperationDelegate();

                    // The comment is saved to the recent-comments history only after a checkin
                    // that needed no merge and raised no error.
                    SaveCheckinComment(mComment);

                    mView.SetDefaultComment(defaultComment);

                    if (!string.IsNullOrEmpty(mLogCheckinInIssueTrackerErrorMessage))
                        GuiMessage.ShowWarning(mLogCheckinInIssueTrackerErrorMessage);
                },
                /*updateProgressDelegate*/ delegate
                {
                    UpdateProgress(progressState);
                });
        }

        /// <summary>
        /// Resubmits the inputs stored by the latest PerformCheckin. It therefore must follow a run
        /// that got past the operation-in-progress check, which is where those fields are set.
        /// </summary>
        internal void RepeatCheckin(
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            PerformCheckin(mChangesToCheckin, mPathsToProceed, mComment,
                mTaskToBeLinkedData, endOperationDelegate, successOperationDelegate);
        }

        void RunCheckin()
        {
            try
            {
                // Works on a copy, so adding the root path below does not change mPathsToProceed,
                // which RepeatCheckin reuses.
                List<string> pathsToProceed = new List<string>(mPathsToProceed);

                if (pathsToProceed.Count == 0)
                    pathsToProceed.Add(mWkInfo.ClientPath);

                CheckinParams checkinParams = new CheckinParams();
                checkinParams.paths = pathsToProceed.ToArray();
                checkinParams.comment = mComment;
                checkinParams.time = DateTime.MinValue;

                checkinParams.flags = CheckinFlags.ProcessSymlinks;

                // The operation is stored in a field before Run. This lets UpdateProgress, on the
                // progress callback, read its status and cancel it while Run executes.
                mCheckInOperation = Plastic.API.CreateCheckInOperation();

                mCheckInResult = mCheckInOperation.Run(checkinParams);

                // With no result, the issue-tracker logging and the task marking are both skipped.
                if (mCheckInResult == null)
                    return;

                // Any issue-tracker logging error comes back through the out parameter.
                // PerformCheckin shows it as a warning after a successful checkin.
                OperationExtensionManager.Checkin(
                    GetIssueTrackerExtension(),
                    mCheckInResult,
                    mComment,
                    mTaskToBeLinkedData != null ?
                        mTaskToBeLinkedData.LinkedTasks : null,
                    out mLogCheckinInIssueTrackerErrorMessage);

                if (mTaskToBeLinkedData == null)
                    return;

                Plastic.API.MarkTaskAsOpen(
                    mTaskToBeLinkedData.IssueTrackerExtension.Extension,
                    mTaskToBeLinkedData.MarkAsOpenTasks,
                    mTaskToBeLinkedData.IssueTrackerUser);
            }
            catch (CmClientMergeNeededException ex)
            {
                // Only a merge needed on the workspace root mount is handled here. For any other
                // mount the exception is rethrown and the caller displays it as an error.
                if (!ex.Mount.IsWorkspaceRoot)
                    throw;

                mLog.InfoFormat("Merge needed when checking in");
                mbIsMergeNeeded = true;
                // The source changeset is kept so callers can read it through MergeSrcChangeset.
                mMergeSrcChangeset = Plastic.API.GetChangesetInfoFromId(mWkInfo, ex.SrcCset);
            }
            catch (CannotPerformPartialCheckinException)
            {
                // The flag is set before rethrowing, so the error is still displayed and callers
                // can also test HasAllMergeChangesRequiredError.
                mbHasAllMergeChangesRequiredError = true;
                throw;
            }
        }

        /// <summary>
        /// Does nothing until RunCheckin has created the operation and it reports a status. Once
        /// the window reports a cancel, Cancel is called on each tick until the status reaches
        /// eciCancelling.
        /// </summary>
        void UpdateProgress(BuildProgressSpeedAndRemainingTime.ProgressData progressState)
        {
            if (mCheckInOperation == null)
                return;

            CheckinStatus status = mCheckInOperation.GetCheckinStatus();
            if (status == null)
                return;

            if (mWindow.HasCheckinCancelled() &&
                status.Status != EnumCheckinStatus.eciCancelling)
            {
                mCheckInOperation.Cancel();
            }

            mWindow.RefreshCheckinProgress(status, progressState);
        }

        /// <summary>
        /// Linked-task data wins when present. Otherwise an extension is looked up from the
        /// repository of the checkin result, so this must run only after mCheckInResult is known to
        /// be non-null.
        /// </summary>
        IssueTrackerExtension GetIssueTrackerExtension()
        {
            if (mTaskToBeLinkedData != null)
                return mTaskToBeLinkedData.IssueTrackerExtension;

            return IssueTrackerExtensionCache.GetIssueTracker(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                Plastic.API.GetRepositorySpec(mCheckInResult.wkInfo));
        }

        /// <summary>
        /// Ends the checkin progress. When a merge is needed it returns at once, leaving linked
        /// tasks, checked elements and views untouched for the incoming-changes flow. On the error
        /// path mbIsMergeNeeded is false, so the views are cleaned and refreshed after a failure
        /// too.
        /// </summary>
        void Finish(Action endOperationDelegate)
        {
            mLog.DebugFormat("Finishing the checkin operation ...");

            mWindow.EndCheckinProgress();
            if (mbIsMergeNeeded)
                return;

            mView.CleanLinkedTasks();
            mView.CleanCheckedElements(mChangesToCheckin);

            mWindow.UpdateTitle();
            mWindow.RefreshView(ViewType.BranchesView);
            mWindow.RefreshView(ViewType.BranchExplorerView);
            mWindow.RefreshView(ViewType.ChangesetsView);
            mWindow.RefreshView(ViewType.ItemsView);
            mWindow.RefreshView(ViewType.PendingChangesView);
            mWindow.RefreshView(ViewType.HistoryView);

            if (endOperationDelegate != null)
                endOperationDelegate();

            // The result is null when Run returned null or threw. Comments, code-review windows
            // and trigger errors are handled only for a real result.
            if (!HasCheckinResult())
                return;

            mView.ClearComments();

            if (mOpenedCodeReviewWindows != null)
            {
                mOpenedCodeReviewWindows.Update(
                    mCheckInResult.RepSpec,
                    mCheckInResult.WorkingBrId,
                    mCheckInResult.AreChangeRequestsApplied);
            }

            if (mCheckInResult.AfterServerCheckInTriggerException != null)
            {
                ExceptionsHandler.DisplayException(
                    mCheckInResult.AfterServerCheckInTriggerException);
            }

            // The merge view is disabled unless the incoming-changes view is the one currently
            // shown.
            if (mSwitcher.IsIncomingChangesView())
                return;

            mSwitcher.DisableMergeView();
        }

        /// <summary>
        /// Clears every per-run result, so a previous run's merge state, error flag, warning or
        /// result cannot leak into the next run.
        /// </summary>
        void InitializeVars()
        {
            mbIsMergeNeeded = false;
            mMergeSrcChangeset = null;
            mbHasAllMergeChangesRequiredError = false;
            mLogCheckinInIssueTrackerErrorMessage = null;
            mCheckInOperation = null;
            mCheckInResult = null;
        }

        bool HasCheckinResult()
        {
            return mCheckInResult != null;
        }

        void SaveCheckinComment(string value)
        {
            // Saved under the "PendingChangesView" key for this workspace id, with the history
            // length taken from the configured CommentsHistorySize.
            RecentCommentsSettings.SaveRecentComment(
                PlasticGuiConfig.GetConfigFile(),
                "PendingChangesView",
                mWkInfo.Id,
                PlasticGuiConfig.Get().Configuration.CommentsHistorySize,
                value);
        }

        void MoveChangesToTargetBranch(
            WorkspaceInfo wkInfo,
            BranchInfo targetBranch)
        {
            Plastic.API.UpdateCheckoutBranch(wkInfo, targetBranch);
            Plastic.API.SwitchToBranch(wkInfo, targetBranch);
        }

        /// <summary>
        /// Inputs of the latest PerformCheckin. RepeatCheckin reuses them.
        /// </summary>
        List<ChangeInfo> mChangesToCheckin;
        List<string> mPathsToProceed;
        string mComment;
        TaskToBeLinkedData mTaskToBeLinkedData;
        /// <summary>
        /// Per-run results, reset by InitializeVars.
        /// </summary>
        bool mbIsMergeNeeded;
        ChangesetInfo mMergeSrcChangeset;
        bool mbHasAllMergeChangesRequiredError;
        string mLogCheckinInIssueTrackerErrorMessage;
        /// <summary>
        /// Written on the worker thread by RunCheckin and read by UpdateProgress from the progress
        /// callback.
        /// </summary>
        ICheckinOperation mCheckInOperation;
        CheckinResult mCheckInResult;
        DependenciesHandler mDependenciesHandler;
        IProgressControls mProgressControls;
        WorkspaceInfo mWkInfo;
        IWorkspaceWindow mWindow;
        IPendingChangesView mView;
        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;

        static readonly ILog mLog = LogManager.GetLogger("CheckinOperation");
    }
}
