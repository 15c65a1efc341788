/*
 * Routes pending-changes actions (checkin, checkin to another branch, shelve, undo and undo
 * unchanged) to three operation objects that are created on first use and then reused for the life
 * of this instance. The constructor only stores the collaborators, and each lazy getter hands its
 * own subset of them to the operation it builds. Before a checkin or shelve, the undo operation's
 * "all merge changes required" flag is cleared, and before an undo, the checkin operation's flag
 * is cleared, so a flag left by the other kind of operation does not linger. Shelve, Undo and
 * UndoUnchanged record a feature-use event for the workspace's repository before starting.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.Utils;
using GluonGui.WorkspaceWindow.Views.Checkin.Operations;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.Update;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesOperations
    {
        /// <summary>
        /// Only stores the dependencies and creates no operation; the operations are built later
        /// from these fields by the Get methods.
        /// </summary>
        public PendingChangesOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IPendingChangesView pendingChangesView,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mPendingChangesView = pendingChangesView;
            mProgressControls = progressControls;
            mUpdateReport = updateReport;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
        }

        public void Checkin(
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            // The undo operation is null until the first Undo or UndoUnchanged call, so there is
            // no flag to clear before then.
            if (mUndoOperation != null)
                mUndoOperation.ClearHasAllMergeChangesRequiredError();

            // The comment, the task link data and both callbacks are passed through unchanged, and
            // the checkin operation decides when to call them.
            GetCheckinOperation().Checkin(
                changesToCheckin, dependenciesCandidates, comment, taskToBeLinkedData,
                endOperationDelegate, successOperationDelegate);
        }

        public void CheckinChangesToADifferentBranch(
            MoveChangesMode moveChangesMode,
            BranchInfo targetBranch,
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            TaskToBeLinkedData taskToBeLinkedData,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            if (mUndoOperation != null)
                mUndoOperation.ClearHasAllMergeChangesRequiredError();

            // This is the same flow as Checkin, but the changes go to targetBranch in the way
            // moveChangesMode selects.
            GetCheckinOperation().CheckinToADifferentBranch(
                moveChangesMode, targetBranch, changesToCheckin, dependenciesCandidates,
                comment, taskToBeLinkedData, endOperationDelegate, successOperationDelegate);
        }

        public void Shelve(
            List<ChangeInfo> changesToShelve,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            System.Action dontAskAgainUndoLinkClick,
            System.Action <CheckinResult> successOperationDelegate)
        {
            // The usage event is recorded before the shelve starts, so it is counted even if the
            // shelve later fails.
            TrackFeatureUseEvent.For(PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo), "create shelveset");

            // Only the undo flag is cleared here; any flag held by the checkin operation is left
            // as it is.
            if (mUndoOperation != null)
                mUndoOperation.ClearHasAllMergeChangesRequiredError();

            GetShelveOperation().Shelve(
                changesToShelve, dependenciesCandidates, comment,
                dontAskAgainUndoLinkClick, successOperationDelegate);
        }

        public void Undo(
            List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates,
            int pendingMergeLinksCount,
            bool bKeepLocalChanges,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            // The tracked feature name depends on the mode: with bKeepLocalChanges true it is
            // "undo checkouts keeping changes", otherwise "undo".
            string feature = bKeepLocalChanges ? "undo checkouts keeping changes" : "undo";

            TrackFeatureUseEvent.For(PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo), feature);

            // This mirrors Checkin: an undo clears the checkin operation's flag and leaves its own
            // flag for UndoOperation to manage.
            if (mCheckinOperation != null)
                mCheckinOperation.ClearHasAllMergeChangesRequiredError();

            GetUndoOperation().Undo(
                changesToUndo, dependenciesCandidates,
                pendingMergeLinksCount, bKeepLocalChanges,
                endOperationDelegate, successOperationDelegate);
        }

        public void UndoUnchanged(
            List<ChangeInfo> changesToUndo,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            // Unlike Undo, this path clears neither operation's merge-changes flag.
            TrackFeatureUseEvent.For(PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo), "undo unchanged");

            GetUndoOperation().UndoUnchanged(
                changesToUndo, endOperationDelegate, successOperationDelegate);
        }

        /// <summary>
        /// Returns true if either operation that already exists reports the error, and false when
        /// neither has been created yet.
        /// </summary>
        public bool HasAllMergeChangesRequiredError()
        {
            if (mCheckinOperation != null && mCheckinOperation.HasAllMergeChangesRequiredError)
                return true;

            return mUndoOperation != null && mUndoOperation.HasAllMergeChangesRequiredError;
        }

        /// <summary>
        /// Creates the checkin operation once and returns the same instance afterwards, so the
        /// state it holds, such as its error flag, carries over from one call to the next.
        /// </summary>
        CheckinOperation GetCheckinOperation()
        {
            if (mCheckinOperation != null)
                return mCheckinOperation;

            mCheckinOperation = new CheckinOperation(
                mWkInfo, mWorkspaceWindow, mSwitcher,
                mMergeViewLauncher, mPendingChangesView, mProgressControls, mOpenedCodeReviewWindows);
            return mCheckinOperation;
        }

        /// <summary>
        /// This is the same lazy pattern; the shelve operation gets neither the merge view launcher
        /// nor the code review windows.
        /// </summary>
        ShelveOperation GetShelveOperation()
        {
            if (mShelveOperation != null)
                return mShelveOperation;

            mShelveOperation = new ShelveOperation(
                mWkInfo, mWorkspaceWindow, mSwitcher, mPendingChangesView, mProgressControls);
            return mShelveOperation;
        }

        /// <summary>
        /// The undo operation is the only one given the update report, the incoming-changes updater
        /// and the mode notification updater.
        /// </summary>
        UndoOperation GetUndoOperation()
        {
            if (mUndoOperation != null)
                return mUndoOperation;

            mUndoOperation = new UndoOperation(
                mWkInfo, mWorkspaceWindow, mSwitcher,
                mPendingChangesView, mProgressControls, mMergeViewLauncher,
                mUpdateReport, mNewIncomingChangesUpdater,
                mWorkspaceModeNotificationUpdater);
            return mUndoOperation;
        }

        /// <summary>
        /// These three fields stay null until their getter first runs, and the null checks in the
        /// public methods depend on that.
        /// </summary>
        CheckinOperation mCheckinOperation;
        ShelveOperation mShelveOperation;
        UndoOperation mUndoOperation;

        readonly NewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly IUpdateReport mUpdateReport;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesView mPendingChangesView;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IViewSwitcher mSwitcher;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly WorkspaceInfo mWkInfo;
    }
}
