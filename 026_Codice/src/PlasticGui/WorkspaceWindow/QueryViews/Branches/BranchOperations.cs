/*
 * Runs the branch actions offered by the branch views: create, switch, merge, cherry-pick,
 * merge-to, code review, rename and delete. The slow operations follow one pattern: show progress,
 * make the server call in the thread waiter's worker delegate, then in the after-operation
 * delegate hide progress and either display the exception and stop or refresh the affected views.
 * Values the worker produces reach the after-operation delegate through captured locals. Create
 * and rename take a data object whose Result flag must be true or nothing happens. Switching goes
 * through a SwitchController built on first use and reused after that.
 */
using Codice;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.Update;
using System;
using System.Collections.Generic;
using System.Text;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchOperations
    {
        /// <summary>
        /// Only stores the collaborators. mViewType tells which branch view owns this instance, so
        /// GetAnotherBranchRelatedView can pick the other one to refresh.
        /// </summary>
        public BranchOperations(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IQueryRefreshableView currentView,
            ViewType viewType,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            SwitchController.IContinueWithPendingChangesQuestionerBuilder questionerBuilder,
            INewIncomingChangesUpdater newIncomingChangesUpdater)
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
        }

        /// <summary>
        /// Returns at once when Result is false. A parent branch with a null name counts as
        /// creating a top-level branch for tracking. The new branch is created from ChangesetId
        /// under ParentBranchInfo, and the optional issue is marked as open in the same worker
        /// call.
        /// </summary>
        public void CreateBranch(
            BranchCreationData branchCreationData,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            if (!branchCreationData.Result)
                return;

            TrackFeatureUseEvent.For(branchCreationData.RepSpec,
                branchCreationData.ParentBranchInfo.BranchName == null
                ? "create top level branch"
                : "create branch");

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingBranch, branchCreationData.BranchName));

            // These locals are shared: the worker writes both, the progress delegate reads
            // progressText, and the after-operation delegate reads newBranchInfo.
            BranchInfo newBranchInfo = null;
            string progressText = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate()
                {
                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreatingBranch, branchCreationData.BranchName);

                    newBranchInfo = Plastic.API.CreateChildBranchFromChangeset(
                        branchCreationData.RepSpec,
                        branchCreationData.ParentBranchInfo,
                        branchCreationData.ChangesetId,
                        branchCreationData.BranchName,
                        branchCreationData.Comments);

                    if (branchCreationData.TaskToMarkAsOpenData != null)
                    {
                        TaskToMarkAsOpenData taskToMarkAsOpenData = 
                            branchCreationData.TaskToMarkAsOpenData;

                        // The progress text is replaced before the issue step, so a progress
                        // notification shows the step that is currently running.
                        progressText = PlasticLocalization.GetString(
                            PlasticLocalization.Name.MarkingIssue,
                            taskToMarkAsOpenData.TaskId,
                            taskToMarkAsOpenData.Extension.GetExtensionName());

                        Plastic.API.MarkTaskAsOpen(
                            taskToMarkAsOpenData.Extension,
                            new List<string>() { taskToMarkAsOpenData.TaskId },
                            taskToMarkAsOpenData.IssueTrackerUser);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // On failure the views are not refreshed and the switch is skipped, because
                    // newBranchInfo may still be null.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mCurrentView.RefreshAndSelect(newBranchInfo);

                    mWorkspaceWindow.RefreshView(GetAnotherBranchRelatedView(mViewType));

                    // The switch starts only after the branch exists and both branch views have
                    // been refreshed.
                    if (branchCreationData.SwitchToBranch)
                        GetSwitchController().SwitchToBranch(
                            branchCreationData.RepSpec,
                            newBranchInfo,
                            false,
                            beforeStartingOperationDelegate,
                            endOperationDelegate);
                },
                /*progressNotifyDelegate*/ delegate
                {
                    mProgressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Same switch path as CreateBranch, but the third argument is true here and false there.
        /// </summary>
        public void SwitchToBranch(
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            TrackFeatureUseEvent.For(repSpec, "switch branch");

            GetSwitchController().SwitchToBranch(repSpec, branchInfo, true,
                beforeStartingOperationDelegate, endOperationDelegate);
        }

        /// <summary>
        /// MergeBranch and CherrypickBranch open the same merge view and differ only in the merge
        /// type they pass.
        /// </summary>
        public void MergeBranch(BranchInfo branchInfo)
        {
            mMergeViewLauncher.MergeFrom(branchInfo, EnumMergeType.BranchLabelMerge);
        }

        public void CherrypickBranch(BranchInfo branchInfo)
        {
            mMergeViewLauncher.MergeFrom(branchInfo, EnumMergeType.BranchCherryPick);
        }

        /// <summary>
        /// A null destination, for example when no target was picked, does nothing. No merge view
        /// is opened.
        /// </summary>
        public void MergeToBranch(BranchInfo srcBranchInfo, BranchInfo dstBranchInfo)
        {
            if (dstBranchInfo == null)
                return;

            mMergeViewLauncher.MergeFromInterval(
                srcBranchInfo,
                dstBranchInfo,
                EnumMergeType.BranchMergeTo);
        }

        /// <summary>
        /// Only branches are handled. A null spec, a null target or any other RepObjectInfo returns
        /// without creating anything.
        /// </summary>
        public void CreateCodeReview(
            RepositorySpec repSpec,
            RepObjectInfo targetObject,
            ILaunchCodeReviewWindow openCodeReviewWindow)
        {
            if (repSpec == null || targetObject == null)
                return;

            if (!(targetObject is BranchInfo))
                return;

            ReviewInfo reviewDataToCreate = BuildReviewInfo.FromBranch(
                (BranchInfo)targetObject, repSpec.Server);

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingCodeReview, reviewDataToCreate.Title));

            ReviewInfo createdReviewInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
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

                    // When there is no window to open, the review still exists on the server, but
                    // the reviews view is not refreshed.
                    if (openCodeReviewWindow == null)
                        return;

                    if (createdReviewInfo == null)
                        return;

                    openCodeReviewWindow.Show(mWkInfo, repSpec, createdReviewInfo, targetObject);

                    mWorkspaceWindow.RefreshView(ViewType.ReviewsView);
                });
        }

        /// <summary>
        /// The branch is renamed only when Result is true. After a successful rename the renamed
        /// branch is reselected, and the other views that show branch names are refreshed along
        /// with the window title.
        /// </summary>
        public void RenameBranch(BranchRenameData branchRenameData)
        {
            if (!branchRenameData.Result)
                return;

            TrackFeatureUseEvent.For(branchRenameData.RepSpec, "rename branch");

            BranchInfo renamedBranch = null;
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.RenamingBranch, branchRenameData.NewName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    renamedBranch = Plastic.API.RenameBranch(
                        mWkInfo, branchRenameData.RepSpec, branchRenameData.BranchInfo, branchRenameData.NewName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mCurrentView.RefreshAndSelect(renamedBranch);
                    mWorkspaceWindow.RefreshView(GetAnotherBranchRelatedView(mViewType));
                    mWorkspaceWindow.RefreshView(ViewType.ChangesetsView);
                    mWorkspaceWindow.RefreshView(ViewType.ItemsView);
                    mWorkspaceWindow.RefreshView(ViewType.LabelsView);

                    mWorkspaceWindow.UpdateTitle();
                });
        }

        /// <summary>
        /// Nothing happens unless the user confirms the alert. repositories[i] is paired with
        /// branchesToDelete[i], so repositories needs at least as many entries as there are
        /// branches. The first repository is the one used for tracking.
        /// </summary>
        public void DeleteBranch(IList<RepositorySpec> repositories, IList<BranchInfo> branchesToDelete)
        {
            if (!DeleteObjectsAlert.ShowBranchAlert(branchesToDelete))
                return;

            TrackFeatureUseEvent.For(repositories[0], "delete branch");

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                (branchesToDelete.Count == 1)? PlasticLocalization.Name.DeletingBranch : PlasticLocalization.Name.DeletingBranches,
                GetBranchNames(branchesToDelete)));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Deletions run one by one in a single worker call. An exception stops the
                    // remaining deletions and skips the view refresh.
                    for (int i = 0; i < branchesToDelete.Count; i++)
                        Plastic.API.DeleteBranch(mWkInfo, repositories[i], branchesToDelete[i]);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mWorkspaceWindow.RefreshView(ViewType.BranchesView);
                    mWorkspaceWindow.RefreshView(ViewType.BranchExplorerView);
                    mWorkspaceWindow.UpdateTitle();
                });
        }

        /// <summary>
        /// Builds a " name," piece for each branch and then drops the final comma. For example,
        /// main and task1 give " main, task1,", which becomes " main, task1".
        /// </summary>
        string GetBranchNames(IList<BranchInfo> branchInfos)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BranchInfo branchInfo in branchInfos)
            {
                builder.AppendFormat(" {0},", branchInfo.BranchName);
            }
            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        /// <summary>
        /// Creates the controller lazily on the first switch. Every later call reuses the same
        /// instance with the same collaborators.
        /// </summary>
        SwitchController GetSwitchController()
        {
            if (mSwitchController == null)
            {
                mSwitchController = new SwitchController(
                    mWkInfo, mWorkspaceWindow, mViewType, mUpdateReport,
                    mQuestionerBuilder, mNewIncomingChangesUpdater);
            }

            return mSwitchController;
        }

        /// <summary>
        /// Maps BranchesView to BranchExplorerView and any other view type to BranchesView, so the
        /// view that was not the caller is the one refreshed.
        /// </summary>
        ViewType GetAnotherBranchRelatedView(ViewType viewType)
        {
            return viewType == ViewType.BranchesView ?
                ViewType.BranchExplorerView : ViewType.BranchesView;
        }

        SwitchController.IContinueWithPendingChangesQuestionerBuilder mQuestionerBuilder;
        IUpdateReport mUpdateReport;
        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        /// <summary>
        /// Stays null until GetSwitchController first runs.
        /// </summary>
        SwitchController mSwitchController;
        IQueryRefreshableView mCurrentView;
        IProgressControls mProgressControls;
        ViewType mViewType;
        IWorkspaceWindow mWorkspaceWindow;
        WorkspaceInfo mWkInfo;

        readonly INewIncomingChangesUpdater mNewIncomingChangesUpdater;
    }

    /// <summary>
    /// A struct, so each assignment or argument passes a copy. Result starts false, and
    /// RenameBranch ignores the data until it is true.
    /// </summary>
    public struct BranchRenameData
    {
        public bool Result;
        internal RepositorySpec RepSpec;
        internal BranchInfo BranchInfo;
        internal string NewName;

        public BranchRenameData(RepositorySpec repSpec, BranchInfo branchInfo, string newName)
        {
            Result = false;
            RepSpec = repSpec;
            BranchInfo = branchInfo;
            // The name is trimmed, so " fix " is stored as "fix". The comparison in
            // BranchRenameValidation sees it in this form.
            NewName = newName.Trim();
        }
    }
}
