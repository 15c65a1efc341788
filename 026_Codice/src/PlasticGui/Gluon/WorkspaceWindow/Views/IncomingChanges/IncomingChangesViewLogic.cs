/*
 * Calculates the changes waiting to come into a Gluon workspace, shows them in a view, and merges
 * the changes the user picks. Refresh runs on a ThreadWaiter worker: it applies local changes in
 * memory, computes out-of-date items against the head tree, builds an IncomingChangesTree, and
 * fills in user names and changeset comments; the after-operation delegate then pushes the results
 * to the view. ProcessMergesForItems and ProcessMergesForConflicts merge on a worker while a
 * progress delegate polls the shared UpdateProgress and MergeSolvedFileConflicts objects, and
 * afterwards they refresh the explorer, checkin and incoming views. AutoRefresh calls Refresh only
 * when the working branch or its changeset has changed, or when new workspace changes are
 * reported, and it pauses for 60 seconds after a failed refresh. The nested interfaces and classes
 * wrap the library calls so the logic can run against other implementations.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.Client.GameUI;
using Codice.Client.GameUI.Update;
using static Codice.Client.GameUI.Update.OutOfDateCalculator;
using Codice.LogWrapper;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Trees;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using GluonGui;
using GluonGui.WorkspaceWindow.Views;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangesViewLogic
    {
        /// <summary>
        /// Only stores its collaborators. newChangesInWk and displayExceptionFunc may be null:
        /// Refresh and AreThereNewPendingChangesInWk skip a null newChangesInWk, and
        /// DisplayException falls back to ExceptionsHandler when no display function is given.
        /// </summary>
        public IncomingChangesViewLogic(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IIncomingChangesView incomingChangesView,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            CheckIncomingChanges.IUpdateIncomingChanges updateIncomingChanges,
            IUpdateProgress updateProgressPanel,
            IUpdateReport updateReport,
            IApplyWorkspaceLocalChanges applyWorkspaceLocalChanges,
            IOutOfDateItemsOperations outOfDateItemsOperations,
            IGetWorkingBranch getWorkingBranch,
            IResolveUserName resolveUserName,
            IResolveChangeset resolveChangeset,
            INewChangesInWk newChangesInWk,
            Action<Exception> displayExceptionFunc)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mIncomingChangesView = incomingChangesView;
            mGuiMessage = guiMessage;
            mProgressControls = progressControls;
            mUpdateIncomingChanges = updateIncomingChanges;
            mUpdateProgressPanel = updateProgressPanel;
            mUpdateReport = updateReport;
            mApplyWorkspaceLocalChanges = applyWorkspaceLocalChanges;
            mOutOfDateItemsOperations = outOfDateItemsOperations;
            mGetWorkingBranch = getWorkingBranch;
            mResolveUserName = resolveUserName;
            mResolveChangeset = resolveChangeset;
            mNewChangesInWk = newChangesInWk;
            mDisplayExceptionFunc = displayExceptionFunc;
        }

        /// <summary>
        /// Reads the tree built by the last Refresh worker step. The field is null until a refresh
        /// has got that far.
        /// </summary>
        public List<IncomingChangeInfo> GetCheckedChanges()
        {
            return CheckedIncomingChanges.Get(mIncomingChangesTree);
        }

        /// <summary>
        /// Uses the same tree as GetCheckedChanges, so the text follows the last completed
        /// calculation.
        /// </summary>
        public string GetProcessMergesButtonText()
        {
            return BuildProcessMergesButtonText.Get(mIncomingChangesTree);
        }

        /// <summary>
        /// mUpdateProgress is replaced at the start of each merge, so this cancels only the merge
        /// that started most recently. Before the first merge the field is still null.
        /// </summary>
        public void Cancel()
        {
            mUpdateProgress.Cancel();
        }

        /// <summary>
        /// Polled with the caller's clock, but failure times are recorded with DateTime.Now. The
        /// caller should therefore pass local time, or the 60-second pause will be off.
        /// </summary>
        public void AutoRefresh(DateTime now)
        {
            // For example, if a refresh failed 45 seconds ago, 45 < 60 and nothing happens. At 61
            // seconds the branch check runs again.
            if (IsAutoRefreshDisabledBecauseExceptionHappened(
                    now, mDateTimeLastExceptionRaisedDuringRefresh))
            {
                mLog.WarnFormat(
                    "AutoRefresh returning because an exception happened in the last {0} seconds",
                    MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION);
                return;
            }

            BranchInfo newWorkingBranch = null;

            // Only the working branch query runs on the worker. The decision to refresh is made in
            // the after-operation delegate, once newWorkingBranch has been assigned.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    newWorkingBranch = mGetWorkingBranch.GetWorkingBranch(mWkInfo.ClientPath);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Failures here are shown to the user but do not update
                    // mDateTimeLastExceptionRaisedDuringRefresh. Only a failing Refresh pauses
                    // auto refresh.
                    if (waiter.Exception != null)
                    {
                        DisplayException(
                           waiter.Exception,
                           mIncomingChangesView,
                           mDisplayExceptionFunc);
                        return;
                    }

                    // mWorkingBranch is the branch recorded by the last successful Refresh worker
                    // step. It is null until then, and in that case any non-null new branch
                    // triggers a refresh.
                    if (!NeedToAutoRefreshView(
                            mNewChangesInWk, mWorkingBranch, newWorkingBranch))
                        return;

                    Refresh();
                });
        }

        /// <summary>
        /// Returns quietly when a refresh or a merge is in progress, so overlapping calls are
        /// dropped rather than queued. The flag is set before the worker starts and cleared in the
        /// after-operation delegate.
        /// </summary>
        public void Refresh()
        {
            if (IsOperationRunning())
                return;
            mIsRefreshing = true;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CalculatingIncomingChanges));

            // These locals are captured by all three delegates. The worker writes progressText at
            // each phase and the progress delegate displays it. outOfDateItems, errorMessages and
            // hasAppliedLocalChanges are read only after the worker has finished.
            string progressText = string.Empty;
            bool hasAppliedLocalChanges = false;
            OutOfDateItems outOfDateItems = null;
            List<ErrorMessage> errorMessages = new List<ErrorMessage>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    progressText =
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ApplyingLocalChanges);

                    // The in-memory result supplies the local and changed trees that the
                    // out-of-date calculation compares. It also supplies the list of local changes
                    // that could later be applied for real.
                    ApplyWorkspaceLocalChanges.ResultForGluon result =
                        mApplyWorkspaceLocalChanges.ApplyForCalculation(mWkInfo);

                    // The result is ignored here, unlike in AutoRefresh, where the same call
                    // decides whether to refresh.
                    if (mNewChangesInWk != null)
                        mNewChangesInWk.Detected();

                    progressText =
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CalculatingIncomingChanges);

                    // Created empty and passed to GetItems first. FilterAppliedLocalChangesToKeep
                    // reads it afterwards, so these two calls must stay in this order.
                    InvolvedChangedItems involvedChangedItems =
                        new InvolvedChangedItems();

                    outOfDateItems = mOutOfDateItemsOperations.GetItems(
                        mWkInfo,
                        result.LocalTree,
                        result.ChangedTree,
                        errorMessages,
                        involvedChangedItems);

                    // When there are no applied changes (null or empty), the filter is skipped and
                    // appliedLocalChangesToKeep stays null.
                    List<ChangeInfo> appliedLocalChangesToKeep = null;
                    if (result.AppliedChanges != null &&
                        result.AppliedChanges.Count != 0)
                    {
                        appliedLocalChangesToKeep =
                            mApplyWorkspaceLocalChanges.FilterAppliedLocalChangesToKeep(
                                result.AppliedChanges, involvedChangedItems);
                    }

                    List<ItemError> ignoredErrors = null;
                    // Local changes are applied to the workspace only when the filter kept at
                    // least one. Otherwise hasAppliedLocalChanges stays false, and the
                    // after-operation delegate later skips the notification and the checkin view
                    // refresh.
                    if (appliedLocalChangesToKeep != null &&
                        appliedLocalChangesToKeep.Count != 0)
                    {
                        hasAppliedLocalChanges = mApplyWorkspaceLocalChanges.ApplyForProcessing(
                            mWkInfo,
                            appliedLocalChangesToKeep,
                            out ignoredErrors);
                    }

                    // Each ignored error is turned into an ErrorMessage shown in the view. Its
                    // item is then removed from the changed out-of-date items, so it will not be
                    // offered for update.
                    if (ignoredErrors != null)
                    {
                        foreach (ItemError error in ignoredErrors)
                        {
                            errorMessages.Add(new ErrorMessage(
                                error.Path, error.Error.Message));
                        }

                        mOutOfDateItemsOperations.FilterItemsThatCannotBeCheckedout(
                            mWkInfo, outOfDateItems, ignoredErrors);
                    }

                    // Counted over all file conflicts found by this refresh, not over a later
                    // selection. Merges use this field as the denominator of the pending-conflicts
                    // label.
                    mTotalFileConflictsCount = outOfDateItems.GetFileConflicts().Count;
                    // Stored as the baseline that AutoRefresh compares against. It is set only
                    // when the worker gets this far, so a failed refresh keeps the previous
                    // branch.
                    mWorkingBranch = mGetWorkingBranch.GetWorkingBranch(mWkInfo.ClientPath);
                    // The same CheckedStateManager instance is passed to every rebuild of the
                    // tree.
                    mIncomingChangesTree = IncomingChangesTree.BuildIncomingChangeCategories(
                        mCheckedStateManager, outOfDateItems.GetOutOfDateItemsByMountList(),
                        outOfDateItems.GetFileConflicts());
                    // User names and comments are resolved on the worker, before the tree reaches
                    // the view. The after-operation delegate needs no further lookups.
                    ResolveIncomingChangesUserNames(mIncomingChangesTree, mResolveUserName);
                    ResolveIncomingChangesComments(mIncomingChangesTree, mResolveChangeset);
                    // Converts each path to a workspace-relative one and sorts by path, ignoring
                    // case, before the view receives the list.
                    FormatErrorMessages(mWkInfo.ClientPath, errorMessages);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Cleared before the exception check, so a failed refresh does not block later
                    // Refresh calls.
                    mIsRefreshing = false;

                    mIncomingChangesView.HideMessage();
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // Starts the 60-second window in which AutoRefresh does nothing. A manual
                        // Refresh call is not affected.
                        mDateTimeLastExceptionRaisedDuringRefresh = DateTime.Now;

                        DisplayException(
                            waiter.Exception,
                            mIncomingChangesView,
                            mDisplayExceptionFunc);
                        return;
                    }

                    // The pending-conflicts label starts at 0 solved out of this refresh's
                    // conflict count. Merge progress later updates it.
                    mIncomingChangesView.UpdateData(
                        mIncomingChangesTree,
                        errorMessages,
                        BuildProcessMergesButtonText.Get(mIncomingChangesTree),
                        BuildFilesSummaryData.GetPendingConflictsLabelData(
                            0, outOfDateItems.GetFileConflicts().Count),
                        BuildFilesSummaryData.GetChangesToApplySummaryText(mIncomingChangesTree));

                    // With nothing incoming, the view shows a message and the merge button is
                    // disabled. The notification and the checkin view refresh are skipped even if
                    // local changes were applied.
                    if (mIncomingChangesTree.IsEmpty())
                    {
                        mIncomingChangesView.DisableProcessMergesButton();
                        mIncomingChangesView.ShowMessage(
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.MergeNothingToDownloadForIncomingView),
                            false);
                        return;
                    }

                    // The update notification and the checkin refresh run only when local changes
                    // were really written by ApplyForProcessing.
                    if (!hasAppliedLocalChanges)
                        return;

                    CheckIncomingChanges.UpdateNotification(
                        mUpdateIncomingChanges,
                        outOfDateItems.HasConflicts());

                    // Gluon: After applying the local changes we need to refresh the view to show the
                    // checked out/checked in items as pending changes
                    mViewHost.RefreshView(ViewType.CheckinView);
                },
                /*progressControl*/ delegate
                {
                    // Shows whichever phase text the worker set most recently.
                    mProgressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// If every item is a conflict, the conflict-only path with MergeContributors is used. An
        /// empty list also counts as all conflicts. Otherwise, plain changes and conflicts are
        /// merged together by MergeItems. Unlike Refresh, this method does not check
        /// IsOperationRunning.
        /// </summary>
        public void ProcessMergesForItems(
            List<IncomingChangeInfo> incomingChanges,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            if (AreAllConflicts(incomingChanges))
            {
                ProcessMergesForConflicts(
                    MergeContributorType.MergeContributors,
                    incomingChanges,
                    beforeStartingOperationDelegate,
                    endOperationDelegate);
                return;
            }

            // Called before any progress UI appears, and only on this mixed path. The conflict
            // path calls it itself.
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            mIsProcessingMerge = true;

            mIncomingChangesView.ShowCancelButton();
            // The update progress panel is used only on this path. ProcessMergesForConflicts
            // leaves it untouched.
            mUpdateProgressPanel.ShowNoCancelableProgress();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProcessingMerge));

            // A fresh object for each run. It is shared with the worker, with the progress
            // delegate, with Cancel through the field, and finally with the update report.
            mUpdateProgress = new UpdateProgress();

            // Filled in by the merge as conflicts are resolved and polled by the progress delegate
            // to find solved and current conflicts.
            MergeSolvedFileConflicts solvedFileConflicts = new MergeSolvedFileConflicts();

            // Timestamped at the start, so speed and remaining time are measured from when the
            // merge began.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Conflicted items are skipped when the out-of-date items are built. They
                    // reach the merge only through the GluonFileConflict list.
                    List<OutOfDateItemsByMount> outOfDateItems = GetOutOfDateItemsByMount(
                        incomingChanges);
                    List<GluonFileConflict> fileConflicts = GetGluonFileConflicts(incomingChanges);
                    // The returned list is not used.
                    mOutOfDateItemsOperations.MergeItems(
                        mWkInfo,
                        outOfDateItems,
                        fileConflicts,
                        mUpdateProgress,
                        solvedFileConflicts);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Everything up to endOperationDelegate runs whether or not the merge threw.
                    // The flag is cleared, the progress UI is hidden, and three views are
                    // refreshed, including this one, which triggers a new calculation.
                    mIsProcessingMerge = false;

                    mIncomingChangesView.HideCancelButton();
                    mProgressControls.HideProgress();
                    mUpdateProgressPanel.EndProgress();

                    mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    mViewHost.RefreshView(ViewType.CheckinView);
                    mViewHost.RefreshView(ViewType.IncomingChangesView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        DisplayException(
                            waiter.Exception,
                            mIncomingChangesView,
                            mDisplayExceptionFunc);
                        return;
                    }

                    // Shown only after a successful run. It does nothing when the merge reported
                    // no error messages.
                    ShowUpdateReportDialog(
                        mWkInfo, mViewHost, mGuiMessage,
                        mProgressControls, mUpdateReport,
                        mUpdateProgress,
                        mUpdateProgressPanel);
                },
                /*progressControl*/ delegate
                {
                    // Runs on every progress tick. It first updates the panel with speed and
                    // remaining time, then the conflict-specific label and list.
                    mUpdateProgressPanel.RefreshProgress(
                        mUpdateProgress,
                        UpdateProgressDataCalculator.CalculateProgressForWorkspaceUpdate(
                            mWkInfo.ClientPath,
                            mUpdateProgress,
                            progressState));

                    // The conflicts are filtered again from incomingChanges on every tick, so only
                    // the selected conflicted items are counted as to be solved.
                    IncomingChangesProgress(
                        mWkInfo.ClientPath,
                        mTotalFileConflictsCount,
                        GetFileConflicts(incomingChanges),
                        solvedFileConflicts,
                        mUpdateProgress,
                        mIncomingChangesView,
                        mProgressControls);
                });
        }

        /// <summary>
        /// Resolves only file conflicts, using the given contributor type. Items not marked
        /// Conflicted are dropped before the merge, but the progress delegate still receives the
        /// whole fileConflicts list.
        /// </summary>
        public void ProcessMergesForConflicts(
            MergeContributorType contributorType,
            List<IncomingChangeInfo> fileConflicts,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            mIsProcessingMerge = true;

            mIncomingChangesView.ShowCancelButton();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProcessingMerge));

            mUpdateProgress = new UpdateProgress();

            MergeSolvedFileConflicts solvedFileConflicts = new MergeSolvedFileConflicts();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    List<GluonFileConflict> gluonConflicts = GetGluonFileConflicts(fileConflicts);
                    mOutOfDateItemsOperations.MergeConflicts(
                        mWkInfo,
                        contributorType,
                        gluonConflicts,
                        mUpdateProgress,
                        solvedFileConflicts);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Unlike the mixed path, there is no update progress panel and no update
                    // report here. After refreshing the views, only the exception is handled.
                    mIsProcessingMerge = false;

                    mIncomingChangesView.HideCancelButton();
                    mProgressControls.HideProgress();

                    mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    mViewHost.RefreshView(ViewType.CheckinView);
                    mViewHost.RefreshView(ViewType.IncomingChangesView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        DisplayException(
                            waiter.Exception,
                            mIncomingChangesView,
                            mDisplayExceptionFunc);
                        return;
                    }
                },
                /*progressControl*/ delegate
                {
                    IncomingChangesProgress(
                        mWkInfo.ClientPath,
                        mTotalFileConflictsCount,
                        fileConflicts,
                        solvedFileConflicts,
                        mUpdateProgress,
                        mIncomingChangesView,
                        mProgressControls);
                });
        }

        /// <summary>
        /// Lets tests set the baseline that HasWorkingBranchChanged compares against, without
        /// running Refresh.
        /// </summary>
        public void SetWorkingBranchForTesting(BranchInfo workingBranch)
        {
            mWorkingBranch = workingBranch;
        }

        /// <summary>
        /// Only Refresh consults this. The merge methods set mIsProcessingMerge but start
        /// regardless of its value.
        /// </summary>
        bool IsOperationRunning() { return mIsRefreshing || mIsProcessingMerge; }

        /// <summary>
        /// Once cancellation is requested, only the canceling message is shown until the worker
        /// ends. Otherwise the solved and current conflicts are worked out from solvedFileConflicts
        /// on each tick.
        /// </summary>
        static void IncomingChangesProgress(
            string wkPath,
            int totalFileConflictsCount,
            List<IncomingChangeInfo> fileConflictsToSolve,
            MergeSolvedFileConflicts solvedFileConflicts,
            UpdateProgress updateProgress,
            IIncomingChangesView incomingChangesView,
            IProgressControls progressControls)
        {
            if (updateProgress.IsCanceled)
            {
                progressControls.ShowProgress(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CancelingMerge));
                return;
            }

            int currentFileConflictNum;
            List<IncomingChangeInfo> solvedFileConflictList;
            IncomingChangeInfo currentFileConflict;
            ClassifyFileConflicts(
                fileConflictsToSolve,
                solvedFileConflicts,
                out currentFileConflictNum,
                out solvedFileConflictList,
                out currentFileConflict);

            // The message counts against the selected conflicts, while the label below counts
            // against mTotalFileConflictsCount. For example, with 3 selected out of 5 found and
            // the second being merged, the message shows 2 of 3 and the label shows solved out of
            // 5.
            progressControls.ShowProgress(GetMergingFileProgressMessage(
                wkPath,
                currentFileConflict,
                currentFileConflictNum,
                solvedFileConflictList.Count,
                fileConflictsToSolve.Count));

            // Until a current conflict is known, the label and the solved list are left as they
            // are. ClassifyFileConflicts returns no solved items when there is no current
            // conflict.
            if (solvedFileConflictList.Count == 0 && currentFileConflict == null)
                return;

            incomingChangesView.UpdatePendingConflictsLabel(
                BuildFilesSummaryData.GetPendingConflictsLabelData(
                    solvedFileConflictList.Count, totalFileConflictsCount));
            incomingChangesView.UpdateSolvedFileConflicts(solvedFileConflictList, currentFileConflict);
        }

        /// <summary>
        /// Returns without a dialog when there are no errors. Otherwise it shows the report, and
        /// only if the user asks for a forced update does it run UpdateForcedOperation on the
        /// chosen paths, passing along the errors those paths do not affect.
        /// </summary>
        static void ShowUpdateReportDialog(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateReport updateReport,
            UpdateProgress progress,
            IUpdateProgress updateProgressNotifier)
        {
            if (progress.ErrorMessages.Count == 0)
                return;

            UpdateReportResult updateReportResult =
                updateReport.ShowUpdateReport(wkInfo, progress.ErrorMessages);

            if (!updateReportResult.IsUpdateForcedRequested())
                return;

            UpdateForcedOperation updateForced =
                new UpdateForcedOperation(
                    wkInfo, viewHost, progress, progressControls,
                    guiMessage, updateProgressNotifier, updateReport);

            updateForced.UpdateForced(
                updateReportResult.UpdateForcedPaths,
                updateReportResult.UnaffectedErrors);
        }

        /// <summary>
        /// A CmClientException is shown inline in the view as an error message. Any other exception
        /// goes to the supplied function, or to ExceptionsHandler when none was given.
        /// </summary>
        static void DisplayException(
            Exception ex,
            IIncomingChangesView incomingChangesView,
            Action<Exception> displayExceptionFunc)
        {
            if (ex is CmClientException)
            {
                incomingChangesView.ShowMessage(ex.Message, true);
                return;
            }

            if (displayExceptionFunc == null)
            {
                ExceptionsHandler.DisplayException(ex);
                return;
            }

            displayExceptionFunc(ex);
        }

        /// <summary>
        /// Changes without a revision or owner keep their current value. Names are looked up one by
        /// one against the server of each change's mount.
        /// </summary>
        static void ResolveIncomingChangesUserNames(
            IncomingChangesTree tree, IResolveUserName resolveUserName)
        {
            if (tree.IsEmpty())
                return;

            foreach (IncomingChangeCategory category in tree.GetNodes())
            {
                foreach (IncomingChangeInfo change in category.GetChanges())
                {
                    RevisionInfo revision = change.GetRevision();
                    if (revision == null || revision.Owner == null)
                        continue;

                    change.SetLastEditedBy(
                        resolveUserName.GetUserNameFromSEID(
                            change.GetMount().RepSpec.Server,
                            revision.Owner));
                }
            }
        }

        /// <summary>
        /// Changeset ids are collected per repository, resolved in one call per repository, and
        /// then copied into the changes as comments. Clear runs only after every lookup has been
        /// read.
        /// </summary>
        static void ResolveIncomingChangesComments(
            IncomingChangesTree tree, IResolveChangeset resolveChangeset)
        {
            if (tree.IsEmpty())
                return;

            Dictionary<RepositorySpec, List<long>> changesetIdsByRepository =
                GetChangesetIdsByRepository(tree);

            foreach (KeyValuePair<RepositorySpec, List<long>> entry in changesetIdsByRepository)
                resolveChangeset.ResolveChangesetsIfNeeded(entry.Key, entry.Value);

            FillIncomingChangesComments(tree, resolveChangeset);

            resolveChangeset.Clear();
        }

        /// <summary>
        /// A change keeps its previous comment when it has no revision or when its changeset was
        /// not resolved.
        /// </summary>
        static void FillIncomingChangesComments(
            IncomingChangesTree tree, IResolveChangeset resolveChangeset)
        {
            foreach (IncomingChangeCategory category in tree.GetNodes())
            {
                foreach (IncomingChangeInfo change in category.GetChanges())
                {
                    RepositorySpec repSpec = change.GetMount().RepSpec;
                    RevisionInfo revision = change.GetRevision();
                    if (revision == null)
                        continue;

                    ChangesetInfo changesetInfo = resolveChangeset.GetChangesetInfo(
                        repSpec, revision.Changeset);

                    if (changesetInfo == null)
                        continue;

                    change.SetComment(changesetInfo.Comment);
                }
            }
        }

        /// <summary>
        /// Updates each message in place and sorts the caller's list. For example, "b.txt" sorts
        /// after "A.txt" because the comparison ignores case.
        /// </summary>
        static void FormatErrorMessages(string wkPath, List<ErrorMessage> messages)
        {
            foreach (ErrorMessage message in messages)
            {
                message.UpdatePath(
                    WorkspacePath.GetWorkspaceRelativePath(wkPath, message.Path));
            }

            messages.Sort(new ErrorMessageComparer());
        }

        /// <summary>
        /// Outputs start as 0, an empty list and null. If there is no current conflict, they are
        /// returned that way even when some conflicts are already resolved. When several items
        /// match the current conflict, the last match wins.
        /// </summary>
        static void ClassifyFileConflicts(
            List<IncomingChangeInfo> fileConflicts,
            MergeSolvedFileConflicts solvedFileConflicts,
            out int currentFileConflictNum,
            out List<IncomingChangeInfo> solvedFileConflictList,
            out IncomingChangeInfo currentFileConflict)
        {
            currentFileConflictNum = 0;
            solvedFileConflictList = new List<IncomingChangeInfo>();
            currentFileConflict = null;

            MergeSolvedFileConflicts.CurrentConflict currentConflict;
            if (!solvedFileConflicts.TryGetCurrentConflict(out currentConflict))
                return;

            // A conflict can be both resolved and current; it is then added to the solved list and
            // also reported as current.
            foreach (IncomingChangeInfo conflict in fileConflicts)
            {
                if (solvedFileConflicts.IsResolved(
                    conflict.GetMount().Id, conflict.GetRevision().ItemId))
                    solvedFileConflictList.Add(conflict);

                if (!IsCurrentConflict(conflict, currentConflict))
                    continue;

                currentFileConflict = conflict;
                currentFileConflictNum = currentConflict.Num;
            }
        }

        /// <summary>
        /// Entries are keyed by RepositorySpec through the dictionary's equality. The same
        /// changeset id is added once for each change that refers to it, so a list can hold
        /// repeats.
        /// </summary>
        static Dictionary<RepositorySpec, List<long>> GetChangesetIdsByRepository(
            IncomingChangesTree tree)
        {
            Dictionary<RepositorySpec, List<long>> result =
                new Dictionary<RepositorySpec, List<long>>();

            foreach (IncomingChangeCategory category in tree.GetNodes())
            {
                foreach (IncomingChangeInfo change in category.GetChanges())
                {
                    RepositorySpec repSpec = change.GetMount().RepSpec;
                    RevisionInfo revision = change.GetRevision();
                    if (revision == null)
                        continue;

                    List<long> currentChangesetIds;

                    if (!result.TryGetValue(repSpec, out currentChangesetIds))
                    {
                        currentChangesetIds = new List<long>();
                        result[repSpec] = currentChangesetIds;
                    }

                    currentChangesetIds.Add(revision.Changeset);
                }
            }

            return result;
        }

        /// <summary>
        /// Only the Changed, Moved, Deleted and Added categories are copied. Moved items are cast
        /// to DiffMoved and the others to DiffChanged, so Difference must hold the matching type.
        /// Conflicted items are left to GetGluonFileConflicts.
        /// </summary>
        static List<OutOfDateItemsByMount> GetOutOfDateItemsByMount(
            List<IncomingChangeInfo> incomingChanges)
        {
            OutOfDateItems outOfDateItemsCollection = new OutOfDateItems();

            foreach (IncomingChangeInfo item in incomingChanges)
            {
                if (item.CategoryType == IncomingChangeCategory.Type.Changed)
                {
                    outOfDateItemsCollection.AddChanged(
                        item.GetMount(),
                        (DiffChanged) item.Difference);
                    continue;
                }

                if (item.CategoryType == IncomingChangeCategory.Type.Moved)
                {
                    outOfDateItemsCollection.AddMoved(
                        item.GetMount(),
                        (DiffMoved) item.Difference);
                    continue;
                }

                if (item.CategoryType == IncomingChangeCategory.Type.Deleted)
                {
                    outOfDateItemsCollection.AddDeleted(
                        item.GetMount(),
                        (DiffChanged) item.Difference);
                    continue;
                }

                if (item.CategoryType == IncomingChangeCategory.Type.Added)
                {
                    outOfDateItemsCollection.AddAdded(
                        item.GetMount(),
                        (DiffChanged) item.Difference);
                    continue;
                }
            }

            // An empty list is returned when nothing was added, instead of asking the empty
            // collection for its list.
            if (outOfDateItemsCollection.HasOutOfDateItems())
                return outOfDateItemsCollection.GetOutOfDateItemsByMountList();

            return new List<OutOfDateItemsByMount>();
        }

        /// <summary>
        /// Keeps the IncomingChangeInfo entries so the progress code can match them by mount and
        /// item id.
        /// </summary>
        static List<IncomingChangeInfo> GetFileConflicts(
            List<IncomingChangeInfo> incomingChanges)
        {
            List<IncomingChangeInfo> fileConflicts = new List<IncomingChangeInfo>();
            foreach (IncomingChangeInfo item in incomingChanges)
            {
                if (!item.CategoryType.Equals(IncomingChangeCategory.Type.Conflicted))
                    continue;
                fileConflicts.Add(item);
            }

            return fileConflicts;
        }

        /// <summary>
        /// Same filter as GetFileConflicts, but it returns each item's Conflict object, which is
        /// what the merge operations take.
        /// </summary>
        static List<GluonFileConflict> GetGluonFileConflicts(
            List<IncomingChangeInfo> incomingChanges)
        {
            List<GluonFileConflict> fileConflicts = new List<GluonFileConflict>();
            foreach (IncomingChangeInfo item in incomingChanges)
            {
                if (!item.CategoryType.Equals(IncomingChangeCategory.Type.Conflicted))
                    continue;
                fileConflicts.Add(item.Conflict);
            }

            return fileConflicts;
        }

        /// <summary>
        /// With no current conflict, the generic processing text is shown. Otherwise the item's
        /// repository path is turned into a workspace path using the platform's directory
        /// separator.
        /// </summary>
        static string GetMergingFileProgressMessage(
            string wkPath,
            IncomingChangeInfo currentFileConflict,
            int currentFileConflictNum,
            int solvedFileConflictsCount,
            int totalFileConflictsCount)
        {
            if (currentFileConflict == null)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProcessingMerge);
            }

            string wkPathForFile = WorkspacePath.GetWorkspacePathFromCmPath(
                wkPath,
                currentFileConflict.GetPath(),
                System.IO.Path.DirectorySeparatorChar);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergingFile,
                currentFileConflictNum, totalFileConflictsCount, wkPathForFile);
        }

        /// <summary>
        /// New pending changes are checked first and short-circuit the rest. Detected is therefore
        /// called on every poll, and the branches are compared only when it returns false.
        /// </summary>
        static bool NeedToAutoRefreshView(
            INewChangesInWk newChangesInWk,
            BranchInfo currentWorkingBranch,
            BranchInfo newWorkingBranch)
        {
            if (AreThereNewPendingChangesInWk(newChangesInWk))
                return true;

            return HasWorkingBranchChanged(currentWorkingBranch, newWorkingBranch);
        }

        /// <summary>
        /// Matches on both the mount id and the item id, since item ids alone are compared within a
        /// single mount.
        /// </summary>
        static bool IsCurrentConflict(
            IncomingChangeInfo conflict,
            MergeSolvedFileConflicts.CurrentConflict currentConflict)
        {
            return conflict.GetMount().Id.Equals(currentConflict.MountId)
                && conflict.GetRevision().ItemId == currentConflict.ItemId;
        }

        /// <summary>
        /// Returns true for an empty list, which sends an empty selection down the conflict-only
        /// path.
        /// </summary>
        static bool AreAllConflicts(List<IncomingChangeInfo> incomingChanges)
        {
            foreach (IncomingChangeInfo item in incomingChanges)
            {
                if (!item.CategoryType.Equals(IncomingChangeCategory.Type.Conflicted))
                    return false;
            }

            return true;
        }

        static bool AreThereNewPendingChangesInWk(INewChangesInWk newChangesInWk)
        {
            if (newChangesInWk == null)
                return false;
            return newChangesInWk.Detected();
        }

        /// <summary>
        /// A null new branch means nothing to compare, so it returns false. A missing baseline with
        /// a known branch returns true. Otherwise it returns true if the branch differs or if the
        /// same branch now has a different changeset, for example changeset 10 moving to 12.
        /// </summary>
        static bool HasWorkingBranchChanged(
            BranchInfo currentIncomingChangesSource,
            BranchInfo newIncomingChangesSource)
        {
            if (newIncomingChangesSource == null)
                return false;

            if (currentIncomingChangesSource == null
                && newIncomingChangesSource != null)
                return true;

            if (!currentIncomingChangesSource.Equals(newIncomingChangesSource))
                return true;

            if (currentIncomingChangesSource.Changeset != newIncomingChangesSource.Changeset)
                return true;

            return false;
        }

        /// <summary>
        /// With the initial DateTime.MinValue the difference is huge, so auto refresh is never
        /// paused before the first failure.
        /// </summary>
        static bool IsAutoRefreshDisabledBecauseExceptionHappened(
            DateTime now, DateTime lastExceptionDateTime)
        {
            return (now - lastExceptionDateTime).TotalSeconds
                < MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION;
        }

        /// <summary>
        /// Separates the in-memory application used for calculation from the application to disk
        /// used before processing. The filter in between decides which applied changes are kept.
        /// </summary>
        public interface IApplyWorkspaceLocalChanges
        {
            ApplyWorkspaceLocalChanges.ResultForGluon
                ApplyForCalculation(WorkspaceInfo wkInfo);

            bool ApplyForProcessing(
                WorkspaceInfo wkInfo,
                List<ChangeInfo> changeInfos,
                out List<ItemError> ignoredErrors);

            List<ChangeInfo> FilterAppliedLocalChangesToKeep(
                List<ChangeInfo> changeInfos,
                InvolvedChangedItems involvedChangedItems);
        }

        /// <summary>
        /// Wraps the out-of-date calculation, the checkout filtering and both merge paths, so the
        /// view logic does not call the updater classes directly.
        /// </summary>
        public interface IOutOfDateItemsOperations
        {
            OutOfDateItems GetItems(
                WorkspaceInfo wkInfo,
                ConfigurationTreeNode localTree,
                TreeChangedNode changedTree,
                List<ErrorMessage> errorMessages,
                InvolvedChangedItems involvedChangedItems);

            void FilterItemsThatCannotBeCheckedout(
                WorkspaceInfo wkInfo,
                OutOfDateItems items,
                List<ItemError> ignoredCheckouts);

            List<OutOfDateItemsByMount> MergeItems(
                WorkspaceInfo wkInfo,
                List<OutOfDateItemsByMount> outOfDateItems,
                List<GluonFileConflict> fileConflicts,
                UpdateProgress updateProgress,
                MergeSolvedFileConflicts solvedFileConflicts);

            void MergeConflicts(
                WorkspaceInfo wkInfo,
                MergeContributorType contributorType,
                List<GluonFileConflict> fileConflicts,
                UpdateProgress updateProgress,
                MergeSolvedFileConflicts solvedFileConflicts);
        }

        public interface IResolveUserName
        {
            string GetUserNameFromSEID(string server, SEID seid);
        }

        public interface IGetWorkingBranch
        {
            BranchInfo GetWorkingBranch(string wkPath);
        }

        /// <summary>
        /// Everything the logic asks of the incoming changes view: data updates during refresh,
        /// progress updates during merges, and the message and button state.
        /// </summary>
        public interface IIncomingChangesView
        {
            void UpdateData(
                IncomingChangesTree tree,
                List<ErrorMessage> errorMessages,
                string processMergesButtonText,
                PendingConflictsLabelData conflictsLabelData,
                string changesToApplySummaryText);

            void UpdatePendingConflictsLabel(PendingConflictsLabelData data);

            void UpdateSolvedFileConflicts(
                List<IncomingChangeInfo> solvedConflicts,
                IncomingChangeInfo currentConflict);

            void ShowMessage(string message, bool isErrorMessage);

            void HideMessage();

            void DisableProcessMergesButton();

            void ShowCancelButton();

            void HideCancelButton();
        }

        /// <summary>
        /// Both apply methods use the same Gluon moved-matching options, so the in-memory pass and
        /// the real pass match moves the same way.
        /// </summary>
        public class ApplyGluonWorkspaceLocalChanges : IApplyWorkspaceLocalChanges
        {
            public ApplyWorkspaceLocalChanges.ResultForGluon
                ApplyForCalculation(WorkspaceInfo wkInfo)
            {
                return ApplyWorkspaceLocalChanges.ApplyInMemoryForGluon(
                    wkInfo,
                    PlasticGui.WorkspaceWindow.Merge.ApplyLocalChanges.
                        GetGluonMovedMatchingOptions());
            }

            public bool ApplyForProcessing(
                WorkspaceInfo wkInfo,
                List<ChangeInfo> changeInfos,
                out List<ItemError> ignoredErrors)
            {
                return ApplyWorkspaceLocalChanges.ApplyForGluon(
                    wkInfo,
                    changeInfos,
                    PlasticGui.WorkspaceWindow.Merge.ApplyLocalChanges.
                        GetGluonMovedMatchingOptions(),
                    out ignoredErrors);
            }

            public List<ChangeInfo> FilterAppliedLocalChangesToKeep(
                List<ChangeInfo> changeInfos,
                InvolvedChangedItems involvedChangedItems)
            {
                return CalculateLocalChangesInvolvedInUpdate.Calculate(
                    changeInfos, involvedChangedItems);
            }
        }

        /// <summary>
        /// Holds the tool launcher handed to both merge paths.
        /// </summary>
        public class OutOfDateItemsOperations : IOutOfDateItemsOperations
        {
            public OutOfDateItemsOperations(IToolLauncher xMergeLauncher)
            {
                mXMergeLauncher = xMergeLauncher;
            }

            /// <summary>
            /// Loads the head tree and the workspace options on every call, then compares the
            /// local, head and changed trees.
            /// </summary>
            OutOfDateItems IOutOfDateItemsOperations.GetItems(
                WorkspaceInfo wkInfo,
                ConfigurationTreeNode localTree,
                TreeChangedNode changedTree,
                List<ErrorMessage> errorMessages,
                InvolvedChangedItems involvedChangedItems)
            {
                ConfigurationTreeNode headTree =
                    TreeLoader.GetHeadConfigurationTree(wkInfo);

                OutOfDateCalculator.Options processOptions =
                    OutOfDateCalculator.GetOptionsForWorkspace(wkInfo);

                return OutOfDateUpdater.CalculateOutOfDateItemsWithTrees(
                    wkInfo,
                    localTree,
                    headTree,
                    changedTree,
                    errorMessages,
                    involvedChangedItems,
                    processOptions);
            }

            /// <summary>
            /// Maps each failed path to its mount and item id and removes it from the changed items
            /// only. Paths that do not resolve to an item are skipped.
            /// </summary>
            void IOutOfDateItemsOperations.FilterItemsThatCannotBeCheckedout(
                WorkspaceInfo wkInfo,
                OutOfDateItems items,
                List<ItemError> ignoredCheckouts)
            {
                if (ignoredCheckouts == null || ignoredCheckouts.Count == 0)
                    return;

                IWorkspaceTreeHandler workspaceTreeHandler =
                    CmConnection.Get().GetWorkspaceTreeHandler();

                foreach (ItemError item in ignoredCheckouts)
                {
                    MountPointId mountId;
                    object itemId = workspaceTreeHandler.
                        GetItemIdWithMountPointIdFromPath(wkInfo, item.Path, out mountId);

                    if (itemId == null)
                        continue;

                    items.RemoveChanged(mountId, itemId);
                }
            }

            List<OutOfDateItemsByMount> IOutOfDateItemsOperations.MergeItems(
                WorkspaceInfo wkInfo,
                List<OutOfDateItemsByMount> outOfDateItems,
                List<GluonFileConflict> fileConflicts,
                UpdateProgress updateProgress,
                MergeSolvedFileConflicts solvedFileConflicts)
            {
                return OutOfDateUpdater.ExecuteForItems(
                    wkInfo,
                    outOfDateItems,
                    fileConflicts,
                    updateProgress,
                    solvedFileConflicts,
                    mXMergeLauncher);
            }

            /// <summary>
            /// Gets the workspace tree handler from the connection on each call, unlike the
            /// launcher, which is fixed at construction.
            /// </summary>
            void IOutOfDateItemsOperations.MergeConflicts(
                WorkspaceInfo wkInfo,
                MergeContributorType contributorType,
                List<GluonFileConflict> fileConflicts,
                UpdateProgress updateProgress,
                MergeSolvedFileConflicts solvedFileConflicts)
            {
                OutOfDateUpdate.ResolveFileConflicts(
                    wkInfo,
                    contributorType,
                    fileConflicts,
                    updateProgress,
                    solvedFileConflicts,
                    CmConnection.Get().GetWorkspaceTreeHandler(),
                    mXMergeLauncher);
            }

            readonly IToolLauncher mXMergeLauncher;
        }

        public class ResolveUserName : IResolveUserName
        {
            string IResolveUserName.GetUserNameFromSEID(string server, SEID seid)
            {
                return UserInfo.Get().GetNameFromSeidOnServer(server, seid);
            }
        }

        public class GetWorkingBranch : IGetWorkingBranch
        {
            BranchInfo IGetWorkingBranch.GetWorkingBranch(string wkPath)
            {
                return OverlappedCalculator.GetWorkingBranch(wkPath);
            }
        }

        /// <summary>
        /// Orders by path with an invariant-culture, case-insensitive comparison. Only the paths
        /// are compared.
        /// </summary>
        class ErrorMessageComparer : IComparer<ErrorMessage>
        {
            int IComparer<ErrorMessage>.Compare(ErrorMessage x, ErrorMessage y)
            {
                return string.Compare(
                    x.Path, y.Path, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Written by worker delegates and read by the UI-side and progress delegates.
        /// mUpdateProgress is also read by Cancel.
        /// </summary>
        volatile BranchInfo mWorkingBranch;
        volatile UpdateProgress mUpdateProgress;
        volatile IncomingChangesTree mIncomingChangesTree;
        volatile int mTotalFileConflictsCount;

        readonly WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly IIncomingChangesView mIncomingChangesView;
        readonly IGuiMessage mGuiMessage;
        readonly IProgressControls mProgressControls;
        readonly IUpdateProgress mUpdateProgressPanel;
        readonly IUpdateReport mUpdateReport;
        readonly CheckIncomingChanges.IUpdateIncomingChanges mUpdateIncomingChanges;
        readonly IApplyWorkspaceLocalChanges mApplyWorkspaceLocalChanges;
        readonly IOutOfDateItemsOperations mOutOfDateItemsOperations;
        readonly IGetWorkingBranch mGetWorkingBranch;
        readonly IResolveUserName mResolveUserName;
        readonly IResolveChangeset mResolveChangeset;
        readonly Action<Exception> mDisplayExceptionFunc;
        readonly INewChangesInWk mNewChangesInWk;

        /// <summary>
        /// Set before a worker starts and cleared in its after-operation delegate.
        /// IsOperationRunning reads them.
        /// </summary>
        bool mIsRefreshing = false;
        bool mIsProcessingMerge = false;
        /// <summary>
        /// DateTime.MinValue stands for "no refresh has failed yet".
        /// </summary>
        DateTime mDateTimeLastExceptionRaisedDuringRefresh = DateTime.MinValue;

        /// <summary>
        /// A single instance reused for every tree rebuild.
        /// </summary>
        readonly CheckedStateManager mCheckedStateManager = new CheckedStateManager();

        /// <summary>
        /// Length of the pause AutoRefresh keeps after a refresh exception. It is also written into
        /// the warning log message.
        /// </summary>
        const int MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION = 60;

        static ILog mLog = LogManager.GetLogger("IncomingChangesViewLogic");

    }
}
