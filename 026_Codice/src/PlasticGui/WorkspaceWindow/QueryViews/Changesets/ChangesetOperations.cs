/*
 * Runs the changeset actions a GUI view can request: creating a branch, labelling, creating a code
 * review, switching, merging, moving and deleting. Each server call goes through a thread waiter.
 * Its first delegate does the work on a background thread, and its second delegate hides the
 * progress, shows any exception and refreshes the affected views. Move and delete chain several
 * such waits. They first check whether the changeset is on the working branch or is the working
 * changeset. If so, they refuse while the workspace has pending changes, and after the operation
 * they run a full workspace update. The merge variants only forward to the merge view launcher
 * with a merge type, and switches go through one switch controller that is built on first use.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui.WorkspaceWindow.Update;
using static PlasticGui.WorkspaceWindow.Update.SwitchController;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.Merge;
using Codice.CM.WorkspaceServer.DataStore.Merge;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    /// <summary>
    /// Holds the collaborators handed in by the owning view. The only state it builds itself is the
    /// switch controller, created on first use.
    /// </summary>
    public class ChangesetOperations
    {
        /// <summary>
        /// Only stores the collaborators and calls nothing. Of these, only openedCodeReviewWindows
        /// is ever checked for null, in PerformDeleteChangeset; the others are used directly by the
        /// operations that need them.
        /// </summary>
        public ChangesetOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IQueryRefreshableView currentView,
            ViewType viewType,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            IContinueWithPendingChangesQuestionerBuilder questionerBuilder,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mCurrentView = currentView;
            mProgressControls = progressControls;
            mViewType = viewType;
            mUpdateReport = updateReport;
            mQuestionerBuilder = questionerBuilder;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
        }

        public void CreateBranch(BranchCreationData branchCreationData)
        {
            // When Result is false nothing happens at all, not even the progress display.
            if (!branchCreationData.Result)
                return;

            // This text is shown on the calling thread before the work starts. The progress
            // delegate later replaces it with progressText.
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingBranch,
                branchCreationData.BranchName));

            // Both locals are written by the background delegate and read later by the after and
            // progress delegates, so they must be captured variables rather than return values.
            BranchInfo newBranchInfo = null;
            string progressText = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // progressText is reassigned at each step so the progress delegate shows the
                    // current step. That is first the branch creation and then, only when a task
                    // is linked, adding the branch to that task.
                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreatingBranch,
                        branchCreationData.BranchName);

                    // no try-catch... let the caller handle the exception and the progress dialog
                    newBranchInfo = Plastic.API.CreateChildBranchFromChangeset(
                        branchCreationData.RepSpec,
                        branchCreationData.ParentBranchInfo,
                        branchCreationData.ChangesetId,
                        branchCreationData.BranchName,
                        branchCreationData.Comments);

                    // Without task data the background work ends once the branch exists.
                    if (branchCreationData.TaskToMarkAsOpenData == null)
                        return;

                    TaskToMarkAsOpenData taskData = branchCreationData.TaskToMarkAsOpenData;

                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.AddingBranchToTask,
                        taskData.TaskId, taskData.Extension.GetExtensionName());

                    // If this call throws, the branch has already been created. The after delegate
                    // still takes the exception path, so no view is refreshed and no switch
                    // happens.
                    Plastic.API.MarkTaskAsOpen(
                        taskData.Extension, new List<string> { taskData.TaskId },
                        taskData.IssueTrackerUser);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // waiter.Exception holds whatever the background delegate threw. On that path
                    // the method returns before any refresh or switch.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mWorkspaceWindow.RefreshView(ViewType.BranchesView);
                    mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);

                    // The switch is optional and happens only after both views have been asked to
                    // refresh.
                    if (!branchCreationData.SwitchToBranch)
                        return;

                    // Switches to the BranchInfo returned by the server rather than to the
                    // creation data, so the workspace moves to the branch that was actually
                    // created. The controller is built on first use by GetSwitchController.
                    GetSwitchController().SwitchToBranch(
                        branchCreationData.RepSpec, newBranchInfo,
                        false, null, null);
                },
                /*progressThreadOperationDelegate*/  delegate
                {
                    mProgressControls.ShowProgress(progressText);
                });
        }

        public void LabelChangeset(ChangesetLabelData changesetLabelData)
        {
            // A false Result skips the tracking, the progress display and the labelling.
            if (!changesetLabelData.Result)
                return;

            // The feature use is recorded before the label is made, so it is counted even when
            // labelling later fails.
            TrackFeatureUseEvent.For(
                changesetLabelData.RepSpec,
                "apply label");

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LabellingChangeset,
                changesetLabelData.LabelName,
                changesetLabelData.ChangesetId));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The changeset's own repository is labelled first. If this throws, the
                    // xlinked repositories are not labelled.
                    Plastic.API.MkLabel(
                        changesetLabelData.RepSpec,
                        changesetLabelData.LabelName,
                        changesetLabelData.ChangesetId,
                        changesetLabelData.Comments);

                    if (!changesetLabelData.LabelAllXlinks)
                        return;

                    // The xlink list is queried only when the caller supplied none. The result is
                    // stored back into the data object, so calling again with the same object
                    // reuses it.
                    if (changesetLabelData.XlinksToLabel == null)
                    {
                        // this query may be slow
                        changesetLabelData.XlinksToLabel =
                            Plastic.API.GetXLinksInChangesetTree(
                                changesetLabelData.RepSpec,
                                changesetLabelData.ChangesetId);
                    }

                    // Applies the same label name and comments in every repository of the xlink
                    // list.
                    Plastic.API.MkLabelInAllXlinkedRepositories(
                        changesetLabelData.XlinksToLabel,
                        changesetLabelData.LabelName,
                        changesetLabelData.Comments);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Labels and the branch explorer are refreshed only when the whole background
                    // delegate completed without throwing.
                    mWorkspaceWindow.RefreshView(ViewType.LabelsView);
                    mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
                });
        }

        public void CreateCodeReview(
            RepositorySpec repSpec,
            RepObjectInfo targetObject,
            ILaunchCodeReviewWindow openCodeReviewWindow)
        {
            // A null repository, a null target, or a target that is not a ChangesetInfo returns
            // silently, with no progress and no message.
            if (repSpec == null)
                return;

            if (targetObject == null)
                return;

            if (!(targetObject is ChangesetInfo))
                return;

            // The review title and other data are built from the changeset and the repository's
            // server before any progress is shown, since the progress text uses the title.
            ReviewInfo reviewDataToCreate = BuildReviewInfo.FromChangeset(
                (ChangesetInfo)targetObject, repSpec.Server);

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingCodeReview,
                reviewDataToCreate.Title));

            ReviewInfo createdReviewInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The server returns its own ReviewInfo for the new review. That object, not
                    // reviewDataToCreate, is used afterwards.
                    createdReviewInfo = Plastic.API.CreateReview(repSpec, reviewDataToCreate);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // A null result ends the operation with no message and no refresh.
                    if (createdReviewInfo == null)
                        return;

                    // With no window launcher the review is still created, but the reviews view is
                    // not refreshed, because the refresh below comes after this return.
                    if (openCodeReviewWindow == null)
                        return;

                    // use the returned review info because it will contain the created code review id
                    openCodeReviewWindow.Show(
                        mWkInfo, repSpec, createdReviewInfo, targetObject);

                    // The reviews view is refreshed after the window is shown.
                    mWorkspaceWindow.RefreshView(ViewType.ReviewsView);
                });
        }

        public void SwitchToChangeset(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            // Delegates entirely to the shared switch controller. The before and end callbacks are
            // passed to it unchanged.
            GetSwitchController().SwitchToChangeset(
                repSpec, csetInfo,
                beforeStartingOperationDelegate,
                endOperationDelegate);
        }

        /// <summary>
        /// This method and the five below only forward to the merge view launcher. The
        /// EnumMergeType argument is the sole difference between them.
        /// </summary>
        public void MergeChangeset(ChangesetInfo csetInfo)
        {
            mMergeViewLauncher.MergeFrom(
                csetInfo, EnumMergeType.ChangesetMerge);
        }

        public void CherryPickChangeset(ChangesetInfo csetInfo)
        {
            mMergeViewLauncher.MergeFrom(
                csetInfo, EnumMergeType.ChangesetCherryPick);
        }

        /// <summary>
        /// The same single-changeset call as above, with the subtractive merge type.
        /// </summary>
        public void SubtractiveChangeset(ChangesetInfo csetInfo)
        {
            mMergeViewLauncher.MergeFrom(
                csetInfo, EnumMergeType.CherrypickSubtractiveMerge);
        }

        /// <summary>
        /// The two changesets are passed as the ends of an interval, in the order given.
        /// </summary>
        public void SubtractiveChangesetInterval(ChangesetInfo iniCsetInfo, ChangesetInfo endCsetInfo)
        {
            mMergeViewLauncher.MergeFromInterval(
                iniCsetInfo, endCsetInfo,
                EnumMergeType.IntervalCherrypickSubtractiveMerge);
        }

        public void CherryPickChangesetInterval(ChangesetInfo iniCsetInfo, ChangesetInfo endCsetInfo)
        {
            mMergeViewLauncher.MergeFromInterval(
                iniCsetInfo, endCsetInfo,
                EnumMergeType.ChangesetIntervalCherryPick);
        }

        /// <summary>
        /// The source changeset and the destination branch are passed as the two ends of the
        /// interval overload.
        /// </summary>
        public void MergeToChangeset(ChangesetInfo srcCsetInfo, BranchInfo dstBranchInfo)
        {
            // Without a destination branch no merge view is launched.
            if (dstBranchInfo == null)
                return;

            mMergeViewLauncher.MergeFromInterval(
                srcCsetInfo, dstBranchInfo,
                EnumMergeType.ChangesetMergeTo);
        }

        public void MoveChangeset(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            BranchInfo targetBranch,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            // The waiter is created before the progress is shown, but nothing runs until Execute.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingChangeset));

            bool bWorkingBranch = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Compares branch ids on the background thread. A changeset on the workspace's
                    // working branch needs a pending-changes check and a full workspace update;
                    // any other changeset is moved directly.
                    bWorkingBranch = csetInfo.BranchId ==
                        Plastic.API.GetWorkingBranch(mWkInfo).Id;
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The working-branch path adds one more background wait before the move
                    // itself.
                    if (bWorkingBranch)
                    {
                        PerformMoveChangesetInWorkingBranch(
                            repSpec, csetInfo, targetBranch,
                            endOperationDelegate,
                            successOperationDelegate);
                        return;
                    }

                    // false means no workspace update, so UpdateViewsAfterMove refreshes the items
                    // and branch explorer views as well.
                    PerformMoveChangeset(
                        repSpec, csetInfo, targetBranch,
                        false, endOperationDelegate,
                        successOperationDelegate);
                });
        }

        public void DeleteChangeset(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            // Confirmation is asked on the calling thread before any progress is shown. Declining
            // ends the operation with no server call.
            if (!UserWantsToDeleteChangeset(
                repSpec, csetInfo, mWkInfo))
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeletingChangeset));

            bool bWorkingChangeset = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // no try-catch... let the caller handle the exception and the progress dialog
                    bWorkingChangeset = csetInfo.ChangesetId ==
                        Plastic.API.GetWorkingChangeset(
                        repSpec, mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The working changeset needs a second confirmation and a pending-changes
                    // check before deletion.
                    if (bWorkingChangeset)
                    {
                        DeleteWorkingChangeset(
                            mWkInfo, csetInfo, repSpec,
                            endOperationDelegate, successOperationDelegate);
                        return;
                    }

                    // false means no workspace update is run after the delete.
                    PerformDeleteChangeset(
                        mWkInfo, csetInfo, repSpec,
                        false, endOperationDelegate, successOperationDelegate);
                });
        }

        /// <summary>
        /// Runs the pending-changes check for a changeset on the working branch. Any pending change
        /// stops the move with a warning; otherwise it moves with a full workspace update.
        /// </summary>
        void PerformMoveChangesetInWorkingBranch(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            BranchInfo targetBranch,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            bool bHasChanges = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs on the background thread, because this call inspects the whole
                    // workspace.
                    bHasChanges = Plastic.API.WorkspaceHasChanges(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // No move is attempted while changes are pending, and the end and success
                    // callbacks are not called.
                    if (bHasChanges)
                    {
                        GuiMessage.ShowWarning(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CannotMoveCsetWithPendingChanges));
                        return;
                    }

                    // true requests the workspace update once the move succeeds.
                    PerformMoveChangeset(
                        repSpec, csetInfo, targetBranch, true,
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        /// <summary>
        /// Performs the move itself. bUpdateFullWkspace decides whether a workspace update follows
        /// and which views are refreshed.
        /// </summary>
        void PerformMoveChangeset(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            BranchInfo targetBranch,
            bool bUpdateFullWkspace,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingChangeset));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Any exception thrown here reaches the after delegate through
                    // waiter.Exception.
                    Plastic.API.MoveChangeset(repSpec, csetInfo, targetBranch);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The end and success callbacks reach no one but UpdateWorkspace, so on the
                    // path without an update this class never calls them.
                    if (bUpdateFullWkspace)
                        UpdateWorkspace(mWkInfo, mWorkspaceWindow, mSwitcher,
                            mMergeViewLauncher, mUpdateReport, mNewIncomingChangesUpdater,
                            endOperationDelegate, successOperationDelegate,
                            mWorkspaceModeNotificationUpdater);

                    // Runs right after UpdateWorkspace is started, not after it finishes.
                    UpdateViewsAfterMove(bUpdateFullWkspace);
                });
        }

        /// <summary>
        /// The changesets, branches and labels views are always refreshed after a move.
        /// </summary>
        void UpdateViewsAfterMove(bool bUpdateFullWkspace)
        {
            mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);
            mWorkspaceWindow.RefreshView(ViewType.BranchesView);
            mWorkspaceWindow.RefreshView(ViewType.LabelsView);

            // With a full workspace update, the items and branch explorer views are not refreshed
            // here.
            if (bUpdateFullWkspace)
                return;

            mWorkspaceWindow.RefreshView(ViewType.ItemsView);
            mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
        }

        /// <summary>
        /// Handles deletion of the changeset the workspace is on. It asks a second question,
        /// refuses while changes are pending, and otherwise deletes with a full workspace update.
        /// </summary>
        void DeleteWorkingChangeset(
            WorkspaceInfo wkInfo,
            ChangesetInfo csetInfo,
            RepositorySpec repSpec,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            // Declining this second question ends the operation before any background work.
            if (!UserWantsToDeleteWorkingChangeset())
                return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            bool bHasChanges = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Uses the wkInfo parameter. DeleteChangeset passes mWkInfo, so it is the same
                    // workspace.
                    bHasChanges = Plastic.API.WorkspaceHasChanges(wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Deleting is refused while changes are pending, with a warning and no call to
                    // the callbacks.
                    if (bHasChanges)
                    {
                        GuiMessage.ShowWarning(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CannotDeleteCsetWithPendingChanges));
                        return;
                    }

                    PerformDeleteChangeset(
                        wkInfo, csetInfo, repSpec, true,
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        /// <summary>
        /// Deletes the changeset unless a pending merge in the workspace involves it. It then shows
        /// the reason for any refusal, updates open code reviews, and either starts a workspace
        /// update or refreshes views.
        /// </summary>
        void PerformDeleteChangeset(
            WorkspaceInfo wkInfo,
            ChangesetInfo csetInfo,
            RepositorySpec repSpec,
            bool bUpdateFullWkspace,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeletingChangeset));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            bool bChangesetInvolvedInPendingMerge = false;
            bool bOperationSucceed = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The merge check runs first on the background thread. When it finds the
                    // changeset, DeleteChangeset is never called and bOperationSucceed stays
                    // false.
                    bChangesetInvolvedInPendingMerge = IsChangesetInvolvedInPendingMerge(csetInfo);

                    // This is why the after delegate tests the merge flag before
                    // bOperationSucceed: the specific pending-merge warning must win over the
                    // generic one.
                    if (bChangesetInvolvedInPendingMerge)
                        return;

                    // A false return is reported as a warning, not as an exception.
                    bOperationSucceed = Plastic.API.DeleteChangeset(repSpec, csetInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (bChangesetInvolvedInPendingMerge)
                    {
                        ShowCantDeleteChangesetInPendingMergeWarning();
                        return;
                    }

                    if (!bOperationSucceed)
                    {
                        ShowCantDeleteChangesetWarning();
                        return;
                    }

                    // Open code review windows are told about the changeset's branch. A null
                    // collection skips this step.
                    if (mOpenedCodeReviewWindows != null)
                        mOpenedCodeReviewWindows.Update(
                            repSpec, csetInfo.BranchId, true);

                    if (bUpdateFullWkspace)
                    {
                        UpdateWorkspace(
                            wkInfo,
                            mWorkspaceWindow, mSwitcher,
                            mMergeViewLauncher, mUpdateReport,
                            mNewIncomingChangesUpdater,
                            endOperationDelegate,
                            successOperationDelegate,
                            mWorkspaceModeNotificationUpdater);

                        // On this path only the changesets view is refreshed; the branch explorer
                        // view is not.
                        mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);
                        return;
                    }

                    // Without a workspace update, both the changesets view and the branch explorer
                    // view are refreshed.
                    mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);
                    mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
                });
        }

        /// <summary>
        /// Runs on the background thread inside PerformDeleteChangeset and reads the status of
        /// mWkInfo. It returns true when any pending change in the workspace has a merge that
        /// involves the given changeset id.
        /// </summary>
        bool IsChangesetInvolvedInPendingMerge(ChangesetInfo csetInfo)
        {
            WorkspaceStatusResult wkStatus = GetStatus.ForWorkspace(
                mWkInfo, GetStatus.DefaultOptions(), PendingChangesOptions.GetMovedMatchingOptions());

            // With no pending changes it returns early, so no merges finder is built.
            if (wkStatus.Changes.Count == 0)
                return false;

            ChangesMergesSearcher mergesSearcher = new ChangesMergesSearcher(
                MergeDataStoreFactory.BuildChangedItemsMergesFinder(mWkInfo));

            // Stops at the first matching change. For example, with changes A and B where only B's
            // merge lists the id, the loop returns true on B.
            foreach (ChangeInfo change in wkStatus.Changes)
            {
                if (mergesSearcher.GetInvolvedChangesetIds(change).Contains(csetInfo.ChangesetId))
                    return true;
            }

            return false;
        }

        static bool UserWantsToDeleteChangeset(
            RepositorySpec repository,
            ChangesetInfo csetInfo,
            WorkspaceInfo wkInfo)
        {
            // The spec string of the changeset fills the placeholder in the warning text, so the
            // user sees which changeset will be deleted.
            SpecGenerator specGenerator = new SpecGenerator();

            // Returns true only when the user picks the Yes button.
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmDeleteChangesetCaption),
                string.Format(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteChangesetWarning),
                    specGenerator.GetSpecFromObjectInfo(
                        csetInfo, repository.Server, wkInfo)),
                PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));
        }

        /// <summary>
        /// This second question is asked only for the workspace's current changeset, after the
        /// first confirmation.
        /// </summary>
        static bool UserWantsToDeleteWorkingChangeset()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteWorkingChangesetCaption),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteWorkingChangeset),
                PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));
        }

        /// <summary>
        /// Shown when the server reports that the delete did not succeed.
        /// </summary>
        static void ShowCantDeleteChangesetWarning()
        {
            GuiMessage.ShowWarning(
                PlasticLocalization.GetString(PlasticLocalization.Name.CantDeleteChangesetCaption),
                PlasticLocalization.GetString(PlasticLocalization.Name.CantDeleteChangeset));
        }

        /// <summary>
        /// Shown when a pending merge in the workspace involves the changeset, in which case the
        /// delete was never attempted.
        /// </summary>
        static void ShowCantDeleteChangesetInPendingMergeWarning()
        {
            GuiMessage.ShowWarning(
                PlasticLocalization.GetString(PlasticLocalization.Name.CantDeleteChangesetCaption),
                PlasticLocalization.GetString(PlasticLocalization.Name.CantDeleteChangesetInPendingMerge));
        }

        /// <summary>
        /// Static, so every dependency is passed in explicitly. It builds a new update operation
        /// each time and runs a Normal update, handing the end and success callbacks to it.
        /// </summary>
        static void UpdateWorkspace(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IUpdateReport updateReport,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate,
            Action successOperationDelegate,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            UpdateWorkspaceOperation updateWorkspaceOperation =
                new UpdateWorkspaceOperation(
                    wkInfo, workspaceWindow, switcher, mergeViewLauncher, updateReport, newIncomingChangesUpdater,
                    workspaceModeNotificationUpdater);

            updateWorkspaceOperation.Run(
                UpdateWorkspaceOperation.UpdateType.Normal,
                endOperationDelegate,
                successOperationDelegate);
        }

        /// <summary>
        /// Builds the controller on first use from the fields as they are at that moment, then
        /// returns the same instance on later calls.
        /// </summary>
        SwitchController GetSwitchController()
        {
            if (mSwitchController == null)
            {
                mSwitchController = new SwitchController(
                    mWkInfo, mWorkspaceWindow, mViewType,
                    mUpdateReport, mQuestionerBuilder,
                    mNewIncomingChangesUpdater);
            }

            return mSwitchController;
        }

        IContinueWithPendingChangesQuestionerBuilder mQuestionerBuilder;
        IUpdateReport mUpdateReport;

        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        /// <summary>
        /// Null until GetSwitchController first runs. It is read only through that method.
        /// </summary>
        SwitchController mSwitchController;
        IQueryRefreshableView mCurrentView;

        IProgressControls mProgressControls;
        /// <summary>
        /// Passed on only to the switch controller.
        /// </summary>
        ViewType mViewType;

        /// <summary>
        /// The readonly fields are set once in the constructor and shared by every operation.
        /// </summary>
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly NewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
    }
}
