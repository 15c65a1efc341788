/*
 * Drives a merge or incoming-changes view. It runs merge work on background threads through an
 * IMergeController, builds a MergeChangesTree from the controller's result, and pushes the tree to
 * an IMergeView along with progress, help-panel and notification updates. Refresh and AutoRefresh
 * first check whether the workspace changeset was deleted, then recalculate; auto refresh also
 * pauses for 60 seconds after a calculation error and recalculates only when the merge source
 * changed or new workspace changes were detected. ProcessMerges either applies a regular merge or
 * follows the merge-to flow, which solves file conflicts, asks for a comment, applies, and may
 * chain into further needed merges. Two flags, set before background work starts and cleared in
 * its completion callback, make Refresh and AutoRefresh return early while another operation is
 * running.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common.Serialization;
using Codice.Client.Common.FsNodeReaders;
using Codice.LogWrapper;
using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    /// <summary>
    /// Implements IGetConflictResolution so that the tree builders can ask for the text of each
    /// directory conflict's chosen resolution; every BuildMergeChangesTree call passes this
    /// instance for that purpose.
    /// </summary>
    public class MergeViewLogic : MergeChangesTree.IGetConflictResolution
    {
        public EnumMergeType MergeType { get { return mMergeType; } }
        /// <summary>
        /// True from the start of a regular ProcessMerges run until its completion callback; the
        /// merge-to path never sets it.
        /// </summary>
        public bool IsProcessingMerge { get { return mbIsProcessingMerge; } }

        /// <summary>
        /// Only stores its collaborators and creates the help object; no merge work starts here.
        /// Later code checks newIncomingChangesUpdater and newChangesInWk for null before using
        /// them, so callers may pass null for either.
        /// </summary>
        public MergeViewLogic(
            WorkspaceInfo wkInfo,
            EnumMergeType mergeType,
            bool isIncomingMerge,
            IMergeController mergeController,
            PlasticNotifier plasticNotifier,
            ShowIncomingChangesFrom from,
            MergeViewCheckedStateManager checkedStateManager,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IMergeViewLauncher mergeViewLauncher,
            IMergeView mergeView,
            INewChangesInWk newChangesInWk,
            IProgressControls progressControls,
            IHelpPanel helpPanel)
        {
            mWkInfo = wkInfo;
            mMergeType = mergeType;
            mbIsIncomingMerge = isIncomingMerge;

            mMergeController = mergeController;
            mPlasticNotifier = plasticNotifier;
            mShowIncomingChangesFrom = from;
            mCheckedStateManager = checkedStateManager;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;

            mMergeViewLauncher = mergeViewLauncher;
            mMergeView = mergeView;
            mNewChangesInWk = newChangesInWk;
            mProgressControls = progressControls;

            mHelpPanel = helpPanel;
            mGuiHelp = GuiHelp.ForPlastic();
        }

        public GuiHelp GuiHelp { get { return mGuiHelp; } }

        /// <summary>
        /// Recalculates as a user-requested refresh. It skips the running-operation guard and the
        /// deleted-changeset check that Refresh performs before calling it.
        /// </summary>
        public void CalculateMergeFromRefresh()
        {
            CalculateMerge(false);
        }

        /// <summary>
        /// Passes true so that the controller's CalculateMerge knows the calculation was started by
        /// auto refresh rather than by the user.
        /// </summary>
        void CalculateMergeFromAutoRefresh()
        {
            CalculateMerge(true);
        }

        /// <summary>
        /// Runs only for incoming merges and never starts while another operation is running or
        /// shortly after a calculation failed. It checks cheaply in the background and calls
        /// CalculateMerge only when the view really needs new data.
        /// </summary>
        public void AutoRefresh()
        {
            if (!mbIsIncomingMerge)
                return;

            if (IsOperationRunning())
                return;

            // For example, if a calculation failed at 10:00:00, a call at 10:00:45 gives 45
            // seconds, which is under 60, so auto refresh returns; a call at 10:01:05 gives 65
            // seconds and proceeds.
            if (IsAutoRefreshDisabledBecauseExceptionHappened(
                    DateTime.Now, mDateTimeLastExceptionRaisedDuringRefresh))
            {
                mLog.WarnFormat(
                    "AutoRefresh returning because an exception happened " + 
                    "in the last {0} seconds", 
                    MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION);
                return;
            }

            // Set before the background work starts so that a second AutoRefresh or Refresh
            // arriving during the wait returns at IsOperationRunning.
            mbIsOperationRunning = true;

            bool workspaceChangesetDeleted = false;
            MergeSource newMergeSource = null;

            // Read on the calling thread. When the user has already solved directory conflicts,
            // auto refresh never recalculates, while Refresh asks for confirmation first.
            int solvedDirConflictsCount = mMergeController
                .GetSolvedDirectoryConflicts();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaceChangesetDeleted = Plastic.API
                        .IsWorkingChangesetDeleted(mWkInfo);

                    // The new merge source is computed only when no directory conflicts are solved
                    // and the changeset still exists; otherwise newMergeSource stays null and
                    // HasMergeSourceChanged treats the source as unchanged.
                    if (solvedDirConflictsCount == 0 &&
                        !workspaceChangesetDeleted)
                    {
                        newMergeSource = mMergeController
                            .CalculateMergeSource(true);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Cleared first so that later refreshes are not blocked even when the
                    // background step failed; CalculateMerge sets the flag again if it runs.
                    mbIsOperationRunning = false;

                    if (waiter.Exception != null)
                    {
                        DisplayException(
                            waiter.Exception, mMergeView);
                        return;
                    }

                    // A deleted working changeset makes the calculated view obsolete, so
                    // processing is disabled and an out-of-date message replaces any
                    // recalculation.
                    if (workspaceChangesetDeleted)
                    {
                        mMergeView.DisableProcessMergesButton();
                        ShowMergeNotificationMessage(
                            mMergeView,
                            PlasticLocalization
                                .GetString(PlasticLocalization.Name.OutOfDateIncomingChangesView));
                        return;
                    }

                    // Covers the case where the merge source was deliberately not computed, so
                    // solved directory conflicts are kept as they are.
                    if (solvedDirConflictsCount > 0)
                        return;

                    if (!NeedsToAutoRefreshView(
                            mbIsIncomingMerge,
                            mNewChangesInWk,
                            mMergeController.MergeSource,
                            newMergeSource))
                        return;

                    // Reached only when the background step succeeded, the changeset exists, no
                    // directory conflicts were solved, and NeedsToAutoRefreshView agreed.
                    CalculateMergeFromAutoRefresh();
                });
        }

        /// <summary>
        /// User-triggered recalculation. Unlike AutoRefresh, it also works for non-incoming merges,
        /// and it asks before discarding solved directory conflicts instead of silently skipping.
        /// </summary>
        public void Refresh()
        {
            if (IsOperationRunning())
                return;

            int solvedDirConflictsCount = mMergeController.GetSolvedDirectoryConflicts();

            if (solvedDirConflictsCount > 0)
            {
                // Returning here leaves the current tree and its solved directory conflicts
                // untouched and never sets the running flag.
                if (!UserWantsToRecalculateWithSolvedDirConflicts(
                        solvedDirConflictsCount))
                    return;
            }

            // Set only after the user confirmed, so a cancelled question does not block later
            // refreshes.
            mbIsOperationRunning = true;

            bool workspaceChangesetDeleted = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaceChangesetDeleted = Plastic.API
                        .IsWorkingChangesetDeleted(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mbIsOperationRunning = false;

                    if (waiter.Exception != null)
                    {
                        DisplayException(
                            waiter.Exception, mMergeView);
                        return;
                    }

                    if (workspaceChangesetDeleted)
                    {
                        mMergeView.DisableProcessMergesButton();
                        ShowMergeNotificationMessage(
                            mMergeView,
                            PlasticLocalization
                                .GetString(PlasticLocalization.Name.OutOfDateIncomingChangesView));
                        return;
                    }

                    // Runs on the completion callback, after the flag was cleared; CalculateMerge
                    // then sets it again for its own background work.
                    CalculateMergeFromRefresh();
                });
        }

        /// <summary>
        /// Applies the user's directory-conflict resolutions in the background, rebuilds the tree
        /// from the controller's updated conflicts, and refreshes the view. It does not check
        /// IsOperationRunning, but it sets the running flag so that refreshes started meanwhile
        /// return early.
        /// </summary>
        public void ResolveDirectoryConflicts(
            List<DirectoryConflictResolutionData> conflictResultions)
        {
            mProgressControls.ShowWarning(string.Empty);
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyingConflicts));

            mbIsOperationRunning = true;

            MergeChangesTree mergeChangesTree = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // If any resolution fails, the tree is never built; the completion callback
                    // then shows the exception and returns without updating the view.
                    DoResolveDirectoryConflicts(conflictResultions, mMergeController);

                    mergeChangesTree = BuildMergeChangesTree(
                        mCheckedStateManager, mbIsIncomingMerge,
                        MergeTypeClassifier.IsCherrypickMerge(mMergeType),
                        mMergeController.MergeSource.repInfo.Id,
                        mMergeController.MergeResult.ResultConflicts,
                        mMergeController.GetRootMountPoint(),
                        this, mResolveChangeset);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mbIsOperationRunning = false;

                    bool bHasMergeFinished = false;

                    // The finally hides progress on every path, including the early return after
                    // an exception.
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            DisplayException(
                                waiter.Exception, mMergeView);
                            return;
                        }

                        bHasMergeFinished =
                            mMergeController.HasMergeFinished();

                        mMergeView.UpdateData(
                            mergeChangesTree,
                            mMergeController.ExplainMergeData,
                            mMergeController.SolvedFileConflicts,
                            mbIsIncomingMerge,
                            mMergeController.IsMergeTo(),
                            bHasMergeFinished);
                        ShowHelp(bHasMergeFinished);
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                    }

                    // Placed after the try, so the status notification appears only after progress
                    // is hidden and only when no exception occurred.
                    if (bHasMergeFinished)
                    {
                        ShowMergeNotificationMessage(
                            mMergeView, mMergeController.GetTextForStatus());
                    }
                },
                /*afterDiscardFirstOne*/ delegate
                {
                    mProgressControls.ShowProgress(mPlasticNotifier.Log);
                    mMergeView.UpdateSolvedDirectoryConflicts();
                });
        }

        /// <summary>
        /// Runs the gating checks in order: the controller must allow merging, shelveset paths are
        /// filtered, and no directory conflicts may be pending. A merge-to then goes to
        /// ProcessMergeTo; anything else is processed in the background with workspace-window
        /// progress and the caller's before, end and success delegates.
        /// </summary>
        public void ProcessMerges(
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IGuiMessage guiMessage,
            List<string> selectedPaths,
            List<string> checkedPaths,
            MergeContributorType contributorType,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            // Returns silently; the reason is expected to have been shown already when
            // CalculateMerge disabled the process button and displayed the status.
            if (!mMergeController.CanMerge())
                return;

            // Holds a clone of the conflicts taken before shelveset filtering. It stays null when
            // no filtering was done, so it can be restored if a later check aborts the operation.
            MergeTreeResult mUnfilteredTreeResult;
            if (!CheckAndFilterCheckedPaths(
                    mMergeController, mProgressControls, checkedPaths,
                    out mUnfilteredTreeResult))
                return;

            if (!CheckPendingDirectoryConflicts(
                    mMergeController, mProgressControls, mbIsIncomingMerge))
            {
                // Restores the unfiltered conflicts so that a blocked attempt does not leave the
                // shelveset filter applied to the controller's result.
                if (mUnfilteredTreeResult != null)
                    mMergeController.MergeResult.ResultConflicts = 
                        mUnfilteredTreeResult;

                return;
            }

            // The merge-to path handles its own progress and cancel button. It does not call the
            // before, end or success delegates, does not touch workspace-window progress, and does
            // not set mbIsProcessingMerge.
            if (mMergeController.IsMergeTo())
            {
                ProcessMergeTo(
                    mMergeController,
                    mPlasticNotifier,
                    mMergeView,
                    workspaceWindow,
                    switcher,
                    mMergeViewLauncher,
                    mProgressControls,
                    guiMessage,
                    selectedPaths,
                    contributorType);
                return;
            }

            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProcessingMerge));

            mMergeView.ShowCancelButton();

            workspaceWindow.ShowProgress();

            // Makes IsOperationRunning true for the whole run and is exposed through
            // IsProcessingMerge.
            mbIsProcessingMerge = true;

            MergeChangesTree mergeChangesTree = null;

            var waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The tree is rebuilt in the finally so that the view can show the partly
                    // processed state even when ProcessMerges throws; the exception still reaches
                    // waiter.Exception.
                    try
                    {
                        mMergeController.ProcessMerges(
                            selectedPaths, contributorType);
                    }
                    finally
                    {
                        mergeChangesTree = BuildMergeChangesTree(
                            mCheckedStateManager, mbIsIncomingMerge, 
                            MergeTypeClassifier.IsCherrypickMerge(mMergeType),
                            mMergeController.MergeSource.repInfo.Id,
                            mMergeController.MergeResult.ResultConflicts,
                            mMergeController.GetRootMountPoint(),
                            this, mResolveChangeset);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    mbIsProcessingMerge = false;

                    bool bHasMergeFinished = false;

                    // The view is updated and the related views are refreshed before any exception
                    // is shown, so partial results appear even after a failure.
                    try
                    {
                        if (endOperationDelegate != null)
                            endOperationDelegate();

                        bHasMergeFinished =
                            mMergeController.HasMergeFinished();

                        mMergeView.UpdateData(
                            mergeChangesTree,
                            mMergeController.ExplainMergeData, 
                            mMergeController.SolvedFileConflicts,
                            mbIsIncomingMerge,
                            mMergeController.IsMergeTo(),
                            bHasMergeFinished);
                        
                        ShowHelp(bHasMergeFinished);

                        RefreshRelatedViewsAfterMerge(workspaceWindow);

                        if (waiter.Exception != null)
                        {
                            DisplayException(waiter.Exception,
                                mMergeView);
                            return;
                        }
                    }
                    finally
                    {
                        // Resetting Cancel in the finally keeps a cancelled run from making the
                        // next operation start out as cancelled; the cancel button and both
                        // progress indicators are hidden on every path.
                        mPlasticNotifier.Cancel = false;

                        mMergeView.HideCancelButton();
                        mProgressControls.HideProgress();
                        workspaceWindow.EndProgress();
                    }

                    // An exception returns from inside the try, so the steps below run only after
                    // a successful run that finished the merge.
                    if (!bHasMergeFinished)
                        return;

                    if (successOperationDelegate != null)
                        successOperationDelegate();

                    if (mNewIncomingChangesUpdater != null)
                        mNewIncomingChangesUpdater.Update(DateTime.Now);

                    // Picks one ending: an incoming view closes itself; otherwise the
                    // configuration may switch to pending changes and disable the merge view;
                    // otherwise a status notification is shown.
                    if (mbIsIncomingMerge)
                    {
                        switcher.CloseIncomingChangesView();
                        return;
                    }

                    if (PlasticGuiConfig.Get()
                        .Configuration.CloseMergeAndOpenPendingChanges)
                    {
                        switcher.ShowPendingChanges();
                        switcher.DisableMergeView();
                        return;
                    }

                    ShowMergeNotificationMessage(
                        mMergeView, 
                        mMergeController.GetTextForStatus());
                },
                /*afterProgressDelegate*/ delegate
                {
                    workspaceWindow.RefreshProgress(
                        CalculateMergeProgressData.FromProgress(
                            mMergeController.GetProgress()));

                    if (mPlasticNotifier.Cancel)
                    {
                        mProgressControls.ShowProgress(PlasticLocalization.
                            GetString(PlasticLocalization.Name.CancelingMerge));
                    }
                    else
                    {
                        mProgressControls.ShowProgress(mPlasticNotifier.Log);
                        mMergeView.UpdateSolvedFileConflicts(
                            mMergeController.SolvedFileConflicts);
                    }
                });
        }

        /// <summary>
        /// Called by the tree builders for each directory conflict; formats the controller's chosen
        /// resolution for that conflict as display text.
        /// </summary>
        public string GetConflictResolution(DirectoryConflict conflict)
        {
            return GetDirectoryConflictResolutionString.Get(
                conflict, mMergeController.ConflictsResolution);
        }

        public Dictionary<DirectoryConflict, DirectoryConflictResolveActions>
            GetConflictsResolution()
        {
            return mMergeController.ConflictsResolution;
        }

        /// <summary>
        /// The help-button variant passes true for bFromHelpButton, whereas the automatic ShowHelp
        /// after updates passes false.
        /// </summary>
        public void ShowHelp()
        {
            DoShowHelp(
                mMergeController.HasMergeFinished(), true);
        }

        /// <summary>
        /// Only raises the notifier flag. The progress callbacks show the canceling text while it
        /// is set, and the completion callbacks of ProcessMerges and ProcessMergeTo reset it to
        /// false.
        /// </summary>
        public void Cancel()
        {
            mPlasticNotifier.Cancel = true;
        }

        /// <summary>
        /// Only merge-to keeps local file-conflict data, so other merge types have nothing to
        /// delete.
        /// </summary>
        public void Dispose()
        {
            if (!mMergeController.IsMergeTo())
                return;

            mMergeController.DeleteMergeToFileConflictsLocalData();
        }

        /// <summary>
        /// Solves the merge-to file conflicts in the background, then ends in one of three ways:
        /// selected paths only update the view, unsolved conflicts show a pending notification, and
        /// a fully solved merge asks for a comment and applies. Applying happens only when
        /// selectedPaths is empty and every conflict was solved.
        /// </summary>
        void ProcessMergeTo(
            IMergeController mergeController,
            PlasticNotifier plasticNotifier,
            IMergeView mergeView,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            List<string> selectedPaths,
            MergeContributorType contributorType)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProcessingMerge));

            mergeView.ShowCancelButton();

            MergeChangesTree mergeChangesTree = null;
            bool allConflictsSolved = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    allConflictsSolved = mergeController.
                        SolveMergeToFileConflicts(selectedPaths, contributorType);

                    mergeChangesTree = BuildMergeChangesTree(
                        mCheckedStateManager, mbIsIncomingMerge,
                        MergeTypeClassifier.IsCherrypickMerge(mMergeType),
                        mMergeController.MergeSource.repInfo.Id,
                        mergeController.MergeResult.ResultConflicts,
                        mergeController.GetRootMountPoint(),
                        this, mResolveChangeset);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Reset before the exception check so that a cancel request never outlives
                    // this run.
                    plasticNotifier.Cancel = false;

                    mergeView.HideCancelButton();
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        DisplayException(waiter.Exception, mMergeView);
                        return;
                    }

                    // With specific paths selected, only those conflicts were solved; the view is
                    // refreshed and nothing is applied yet.
                    if (selectedPaths.Count != 0)
                    {
                        bool hasMergeToFinished = mergeController.HasMergeToFinished();

                        mergeView.UpdateData(
                            mergeChangesTree, mMergeController.ExplainMergeData,
                            mMergeController.SolvedFileConflicts,
                            mbIsIncomingMerge,
                            true, hasMergeToFinished);
                        ShowHelp(hasMergeToFinished);

                        return;
                    }

                    if (!allConflictsSolved)
                    {
                        mergeView.UpdateData(mergeChangesTree, 
                            mMergeController.ExplainMergeData, 
                            mMergeController.SolvedFileConflicts,
                            mbIsIncomingMerge,
                            true, false);
                        ShowHelp(false);

                        // Tells the user that file conflicts remain, so the merge-to cannot be
                        // applied yet.
                        progressControls.ShowNotification(
                            PlasticLocalization.GetString(PlasticLocalization.
                                Name.MergeToPendingFileConflicts));
                        return;
                    }

                    mergeView.UpdateData(mergeChangesTree,
                        mMergeController.ExplainMergeData,
                        mMergeController.SolvedFileConflicts,
                        mbIsIncomingMerge,
                        true, true);
                    ShowHelp(true);

                    mergeView.UpdateSolvedFileConflicts(mMergeController.SolvedFileConflicts);

                    string comment = null;

                    bool bCancel;
                    // If the user cancels the comment prompt, the solved conflicts remain shown
                    // and nothing is applied.
                    comment = mergeView.GetComments(out bCancel);

                    if (bCancel)
                        return;

                    ApplyMergeTo(mergeController, mergeView, workspaceWindow,
                        switcher, mergeViewLauncher, progressControls,
                        guiMessage, comment);
                },
                /*afterProgressDelegate*/ delegate
                {
                    if (plasticNotifier.Cancel)
                    {
                        progressControls.ShowProgress(PlasticLocalization.
                            GetString(PlasticLocalization.Name.CancelingMerge));
                    }
                    else
                    {
                        progressControls.ShowProgress(plasticNotifier.Log);
                        mergeView.UpdateSolvedFileConflicts(mMergeController.
                            SolvedFileConflicts);
                    }
                });
        }

        /// <summary>
        /// Applies the merge-to with the given comment in the background. On success the branch
        /// explorer is refreshed, then either the needed merges reported in the result are handled
        /// or the merge view is disabled in favour of the branch explorer.
        /// </summary>
        static void ApplyMergeTo(
            IMergeController mergeController,
            IMergeView mergeView,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string comment)
        {
            progressControls.ShowProgress(PlasticLocalization.
                GetString(PlasticLocalization.Name.ProcessingMerge));

            ClientMergeToResult result = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    result = mergeController.ApplyMergeTo(comment);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        DisplayException(waiter.Exception, mergeView);
                        return;
                    }

                    // Refreshed before the branch so that the branch explorer is current in both
                    // outcomes.
                    workspaceWindow.RefreshView(ViewType.BranchExplorerView);

                    if (ClientMergeToResultChecker.HasNeededMerges(result))
                    {
                        ProcessNeededMerges(result, switcher, mergeViewLauncher, guiMessage);
                        return;
                    }

                    switcher.DisableMergeView();
                    switcher.ShowBranchExplorerView();
                });
        }

        /// <summary>
        /// Applies resolutions through the controller one by one and retries ones that fail with
        /// CmConflictCannotBeResolvedException after the others. Any other exception stops the loop
        /// at once, and resolutions applied earlier stay applied.
        /// </summary>
        static void DoResolveDirectoryConflicts(
            List<DirectoryConflictResolutionData> conflictResultions,
            IMergeController mergeController)
        {
            Queue<DirectoryConflictResolutionData> conflictsToResolveQueue = 
                new Queue<DirectoryConflictResolutionData>(conflictResultions);

            // When we spot a conflict that cannot be resolved now, we add it back to the
            // queue and try again so it can be resolved when there's a new resolution that
            // might help. When we get a full cycle of conflicts to resolve and none can
            // be resolved, we stop because the conflicts won't be resolved after another
            // iteration of the exact same conflicts.
            int numberOfConflictsThatCannotResolve = 0;

            // Example with queue [A, B] where A needs B first: A fails, so the count is 1 and the
            // queue is [B, A]; since 1 < 2 the loop continues. B succeeds and the count resets to
            // 0; then A succeeds. If both fail, the count reaches 2 with 2 queued, and
            // CmClientException is thrown with 2. An empty list skips the loop.
            while (conflictsToResolveQueue.Count > 0)
            {
                DirectoryConflictResolutionData conflict = conflictsToResolveQueue.Dequeue();

                try
                {
                    mergeController.ResolveDirectoryConflict(conflict);

                    // Conflict properly resolved so we can reset the cannot resolve counter
                    numberOfConflictsThatCannotResolve = 0;
                }
                catch (CmConflictCannotBeResolvedException)
                {
                    numberOfConflictsThatCannotResolve++;

                    conflictsToResolveQueue.Enqueue(conflict);

                    if (numberOfConflictsThatCannotResolve < conflictsToResolveQueue.Count)
                        continue;

                    // With a single stuck conflict the original exception is rethrown, keeping its
                    // specific message instead of the generic count.
                    if (conflictsToResolveQueue.Count == 1)
                        throw;

                    throw new CmClientException("DIR_CONFLICTS_CANNOT_BE_APPLIED",
                        conflictsToResolveQueue.Count);
                }
            }
        }

        /// <summary>
        /// Affects only shelveset merges with a non-null checked list. An empty list shows a
        /// warning and returns false. Otherwise the current conflicts are cloned into the out value
        /// before the controller filters them to the checked paths, so the caller can undo the
        /// filter.
        /// </summary>
        static bool CheckAndFilterCheckedPaths(
            IMergeController mergeController,
            IProgressControls progressControls,
            List<string> checkedPaths,
            out MergeTreeResult mUnfilteredTreeResult)
        {
            mUnfilteredTreeResult = null;

            if (!mergeController.IsShelvesetMerge())
                return true;

            if (checkedPaths == null)
                return true;

            if (checkedPaths.Count == 0)
            {
                progressControls.ShowWarning(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NothingCheckedForMerge));
                return false;
            }

            MergeTreeResult treeResult = mergeController.MergeResult.ResultConflicts;

            // Without a conflict tree there is nothing to filter, and the out value stays null.
            if (treeResult == null)
                return true;

            mUnfilteredTreeResult = (MergeTreeResult)treeResult.Clone();
            mergeController.FilterShelvesetToApply(checkedPaths);

            return true;
        }

        /// <summary>
        /// Returns true when no directory conflicts are pending. Otherwise it shows a warning whose
        /// text depends on whether file conflicts also exist and on whether this is an incoming
        /// merge, and returns false.
        /// </summary>
        static bool CheckPendingDirectoryConflicts(
            IMergeController mergeController,
            IProgressControls progressControls,
            bool isIncomingMerge)
        {
            int numberOfPendingConflicts = mergeController.GetPendingDirectoryConflicts();

            if (numberOfPendingConflicts == 0)
                return true;

            bool isConflictedMerge = MergeTreeResultParser.HasFileConflicts(
                mergeController.MergeResult.ResultConflicts);

            progressControls.ShowWarning(
                MergeViewTexts.GetPendingDirectoryConflictsWarning(
                    isConflictedMerge, numberOfPendingConflicts, isIncomingMerge));

            return false;
        }

        /// <summary>
        /// Called after processing whether or not it failed, so the branch explorer, items and
        /// pending changes views and the window title reflect whatever the merge changed.
        /// </summary>
        static void RefreshRelatedViewsAfterMerge(IWorkspaceWindow workspaceWindow)
        {
            workspaceWindow.RefreshView(ViewType.BranchExplorerView);
            workspaceWindow.RefreshView(ViewType.ItemsView);
            workspaceWindow.RefreshView(ViewType.PendingChangesView);
            workspaceWindow.UpdateTitle();
        }

        /// <summary>
        /// When the checker allows it, only the first needed merge is offered; otherwise all needed
        /// merges are listed in an informational message and the user is sent back to the branch
        /// explorer.
        /// </summary>
        static void ProcessNeededMerges(
            ClientMergeToResult result,
            IViewSwitcher switcher, 
            IMergeViewLauncher mMergeViewLauncher,
            IGuiMessage guiMessage)
        {
            if (ClientMergeToResultChecker.
                CanProcessNeededMerge(result.NeededMerges))
            {
                ProcessNeededMerge(result.NeededMerges[0],
                    switcher, mMergeViewLauncher, guiMessage);
                return;
            }

            NofityNeededMerges(result.NeededMerges, guiMessage);

            switcher.DisableMergeView();
            switcher.ShowBranchExplorerView();
        }

        static void NofityNeededMerges(
            List<ClientMergeToResult.MergeInfo> neededMerges, IGuiMessage guiMessage)
        {
            string message = MergeToNeededMergesMessages.BuildMultiRepoMergeNeededMessage(neededMerges);

            guiMessage.ShowMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.Merge),
                message, GuiMessageType.Informational);
        }

        /// <summary>
        /// Both answers close the merge view. Yes launches a new merge-to for the needed merge,
        /// while no goes to the branch explorer.
        /// </summary>
        static void ProcessNeededMerge(
            ClientMergeToResult.MergeInfo mergeInfo,
            IViewSwitcher switcher,
            IMergeViewLauncher mMergeViewLauncher,
            IGuiMessage guiMessage)
        {
            if (!guiMessage.ShowYesNoQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Merge),
                    MergeToNeededMergesMessages.BuildMergeNeededQuestion(mergeInfo)))
            {
                switcher.DisableMergeView();
                switcher.ShowBranchExplorerView();
                return;
            }

            switcher.DisableMergeView();

            LaunchMergeTo(mergeInfo, switcher, mMergeViewLauncher, guiMessage);
        }

        /// <summary>
        /// Returns true only for the positive response of the confirmation dialog.
        /// </summary>
        static bool UserWantsToRecalculateWithSolvedDirConflicts(
            int solvedDirConflictsCount)
        {
            return Codice.Client.Common.GuiMessage.ShowQuestion(
                MergeViewTexts.GetSolvedDirectoryConflictQuestion(solvedDirConflictsCount),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmRecalculateMergeMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.RecalculateButton),
                null) == GuiMessageResponseButton.Positive;
        }

        /// <summary>
        /// Shown when CalculateMerge refused to run because the workspace has pending changes; it
        /// is flagged as an error message.
        /// </summary>
        static void ShowMergeWithPendingChangesMessage(IMergeView mergeView)
        {
            mergeView.ShowMessage(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeWithPendingChangesTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeWithPendingChangesMessage),
                true);
        }

        /// <summary>
        /// Shown as a non-error message, with the text usually being the controller's status.
        /// </summary>
        static void ShowMergeNotificationMessage(IMergeView mergeView, string messageText)
        {
            mergeView.ShowMessage(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeNotificationMessageTitle),
                messageText, false);
        }

        void ShowHelp(bool hasMergeFinished)
        {
            DoShowHelp(hasMergeFinished, false);
        }

        /// <summary>
        /// Passes the current merge result and whether there is explain data to the shared help
        /// logic, which decides what the help panel shows.
        /// </summary>
        void DoShowHelp(bool hasMergeFinished, bool bFromHelpButton)
        {
            PlasticGui.Help.ShowHelp.ForMerge(
                mGuiHelp,
                mMergeType,
                mMergeController.MergeResult,
                mShowIncomingChangesFrom,
                hasMergeFinished,
                !mMergeController.ExplainMergeData.IsEmpty(),
                mHelpPanel,
                bFromHelpButton);
        }

        /// <summary>
        /// Used only for calculation errors: any CmException appears as a warning inside the view,
        /// and everything else goes through DisplayException.
        /// </summary>
        void DisplayCalculateMergeException(Exception ex, IMergeView mergeView)
        {
            if (ex is CmException)
            {
                 DisplayExceptionAsMessage(ex, mergeView);
                 return;
            }

            DisplayException(ex, mMergeView);
        }

        /// <summary>
        /// CmClientException messages, such as the one from DoResolveDirectoryConflicts, appear as
        /// a warning inside the view; every other exception goes to the global exceptions handler.
        /// </summary>
        static void DisplayException(
            Exception ex, IMergeView mergeView)
        {
            if (ex is CmClientException)
            {
                DisplayExceptionAsMessage(ex, mergeView);
                return;
            }

            ExceptionsHandler.DisplayException(ex);
        }

        static void DisplayExceptionAsMessage(
            Exception ex, IMergeView mergeView)
        {
            mergeView.ShowMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.Warning),
                ex.Message, true);
        }

        bool IsOperationRunning()
        {
            return mbIsOperationRunning || mbIsProcessingMerge;
        }

        /// <summary>
        /// A changed merge source always triggers a refresh. Otherwise only incoming views refresh,
        /// and only when no new-changes detector exists or it reports detected changes.
        /// </summary>
        static bool NeedsToAutoRefreshView(
            bool isIncomingView,
            INewChangesInWk newChangesInWk,
            MergeSource currentMergeSource,
            MergeSource newMergesSource)
        {
            if (HasMergeSourceChanged(currentMergeSource, newMergesSource))
                return true;

            if (!isIncomingView)
                return false;

            if (newChangesInWk != null && !newChangesInWk.Detected())
                return false;

            return true;
        }

        /// <summary>
        /// A null new source means no source was computed, so nothing changed. A null current
        /// source counts as changed. Otherwise the repository and the source, destination, branch
        /// and ancestor ids are compared; for example, the same repository with srcCsetId 10 versus
        /// 12 gives true.
        /// </summary>
        static bool HasMergeSourceChanged(
            MergeSource currentMergeSource,
            MergeSource newMergeSource)
        {
            if (newMergeSource == null)
                return false;

            if (currentMergeSource == null)
                return true;

            if (currentMergeSource == newMergeSource)
                return false;

            if (!currentMergeSource.repInfo.Equals(newMergeSource.repInfo))
                return true;

            if (currentMergeSource.srcCsetId != newMergeSource.srcCsetId)
                return true;

            if (currentMergeSource.dstCsetId != newMergeSource.dstCsetId)
                return true;

            if (currentMergeSource.dstBrId != newMergeSource.dstBrId)
                return true;

            if (currentMergeSource.ancestorCsetId != newMergeSource.ancestorCsetId)
                return true;

            return false;
        }

        /// <summary>
        /// Incoming views use the incoming builder, which takes neither the checked-state manager
        /// nor the cherrypick flag; other views use the merge-view builder. User names and comments
        /// are resolved before returning, on the calling thread, which is the background thread for
        /// every caller here.
        /// </summary>
        static MergeChangesTree BuildMergeChangesTree(
            MergeViewCheckedStateManager checkedStateManager,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            RepId repId,
            MergeTreeResult resultConflicts,
            MountPointWithPath rootMountPoint,
            MergeChangesTree.IGetConflictResolution getConflictResolution,
            IResolveChangeset resolveChangeset)
        {
            MergeChangesTree result = isIncomingMerge ?
                MergeChangesTree.BuildForIncomingChangesView(
                    repId, resultConflicts, getConflictResolution, rootMountPoint) :
                MergeChangesTree.BuildForMergeView(checkedStateManager,
                    repId, resultConflicts, getConflictResolution, rootMountPoint,
                    isCherrypickMerge);

            ResolveUserNamesAndComments(result, resolveChangeset);

            return result;
        }

        static void ResolveUserNamesAndComments(
            MergeChangesTree mergeChangesTree,
            IResolveChangeset resolveChangeset)
        {
            mergeChangesTree.ResolveUserNames(new MergeChangesTree.ResolveUserName());
            mergeChangesTree.ResolveComments(resolveChangeset);
        }

        /// <summary>
        /// The initial DateTime.MinValue gives a difference far above the limit, so auto refresh is
        /// enabled until a calculation fails.
        /// </summary>
        static bool IsAutoRefreshDisabledBecauseExceptionHappened(
            DateTime now, DateTime lastExceptionDateTime)
        {
            return (now - lastExceptionDateTime).TotalSeconds <
                MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION;
        }

        /// <summary>
        /// Looks up the source changeset of the needed merge in the background, then opens a
        /// ChangesetMergeTo from that changeset to the destination branch. A lookup failure is
        /// shown as an error dialog and nothing is launched.
        /// </summary>
        static void LaunchMergeTo(
            ClientMergeToResult.MergeInfo mergeInfo,
            IViewSwitcher switcher,
            IMergeViewLauncher mMergeViewLauncher,
            IGuiMessage guiMessage)
        {
            ChangesetInfo csetInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    csetInfo = Plastic.API.GetChangesetInfoFromId(
                        mergeInfo.Mount.RepSpec, mergeInfo.SourceChangesetId);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        guiMessage.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mMergeViewLauncher.MergeFromInterval(
                        csetInfo, mergeInfo.DestinationBranchInfo,
                        EnumMergeType.ChangesetMergeTo);
                });
        }

        /// <summary>
        /// Shared by refresh and auto refresh. It checks pending changes, calculates, builds the
        /// tree, updates the view and help, and then picks a status notification. The flag and
        /// timestamp it sets are what AutoRefresh reads.
        /// </summary>
        void CalculateMerge(bool bIsLaunchedFromAutoRefresh)
        {
            bool bAllowMerge = true;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CalculatingMerge));

            mbIsOperationRunning = true;

            MergeChangesTree mergeChangesTree = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Calculation is blocked only when the configuration forbids merging with
                    // pending changes, the controller says the check is needed, and pending
                    // changes exist. The early return leaves the tree null, and the completion
                    // callback shows the pending-changes message.
                    if (!ClientConfig.Get().MergeWithPendingChanges() &&
                        mMergeController.IsPendingChangesInWorkspaceCheckNeeded() &&
                        mMergeController.HasPendingChangesInWorkspace())
                    {
                        bAllowMerge = false;
                        return;
                    }

                    mMergeController.CalculateMerge(
                        true, bIsLaunchedFromAutoRefresh, mNewIncomingChangesUpdater);

                    // Unlike the other builder calls, this one guards against a null MergeResult.
                    mergeChangesTree = BuildMergeChangesTree(
                        mCheckedStateManager, mbIsIncomingMerge,
                        MergeTypeClassifier.IsCherrypickMerge(mMergeType),
                        mMergeController.MergeSource.repInfo.Id,
                        mMergeController.MergeResult != null ?
                            mMergeController.MergeResult.ResultConflicts : null,
                        mMergeController.GetRootMountPoint(),
                        this, mResolveChangeset);

                    if (mNewChangesInWk != null)
                        mNewChangesInWk.Detected();
                },
                /*afterOperationDelegate*/ delegate
                {
                    mbIsOperationRunning = false;

                    bool bHasMergeFinished = false;

                    try
                    {
                        if (waiter.Exception != null)
                        {
                            // Only this path records the time, which makes AutoRefresh pause for
                            // 60 seconds; exceptions in Refresh or AutoRefresh's own background
                            // step do not.
                            mDateTimeLastExceptionRaisedDuringRefresh = DateTime.Now;

                            DisplayCalculateMergeException(
                                waiter.Exception, mMergeView);
                            return;
                        }

                        if (!bAllowMerge)
                        {
                            ShowMergeWithPendingChangesMessage(mMergeView);
                            return;
                        }

                        bHasMergeFinished =
                            mMergeController.HasMergeFinished();

                        mMergeView.UpdateData(
                            mergeChangesTree,
                            mMergeController.ExplainMergeData,
                            mMergeController.SolvedFileConflicts,
                            mbIsIncomingMerge,
                            mMergeController.IsMergeTo(),
                            bHasMergeFinished);
                        ShowHelp(bHasMergeFinished);
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                    }

                    // Reached only without an exception and with the merge allowed, because the
                    // earlier returns leave the whole callback. The checks in order are: merging
                    // is not possible, the merge is already finished, or an incoming view has
                    // nothing to merge, and each one shows the status.
                    if (!mMergeController.CanMerge())
                    {
                        mMergeView.DisableProcessMergesButton();
                        ShowMergeNotificationMessage(
                            mMergeView, mMergeController.GetTextForStatus());
                        return;
                    }

                    if (bHasMergeFinished)
                    {
                        ShowMergeNotificationMessage(
                            mMergeView, mMergeController.GetTextForStatus());
                        return;
                    }

                    if (!mbIsIncomingMerge)
                        return;

                    if (!MergeChangesTreeParser
                            .HasItemsToMerge(mergeChangesTree))
                    {
                        ShowMergeNotificationMessage(
                            mMergeView,
                            mMergeController.GetTextForStatus());
                    }
                },
                /*afterDiscardFirstOne*/ delegate
                {
                    mProgressControls.ShowProgress(
                        mPlasticNotifier.Log);
                });
        }

        static ILog mLog = LogManager.GetLogger("MergeViewLogic");

        const int MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION = 60;

        /// <summary>
        /// Set by refresh, calculation and directory-conflict resolution, while mbIsProcessingMerge
        /// belongs to ProcessMerges; IsOperationRunning combines the two.
        /// </summary>
        bool mbIsOperationRunning = false;
        bool mbIsProcessingMerge = false;

        /// <summary>
        /// DateTime.MinValue means no calculation has failed yet.
        /// </summary>
        DateTime mDateTimeLastExceptionRaisedDuringRefresh = DateTime.MinValue;

        readonly GuiHelp mGuiHelp;
        readonly IHelpPanel mHelpPanel;
        readonly IProgressControls mProgressControls;
        readonly INewChangesInWk mNewChangesInWk;
        readonly IMergeView mMergeView;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly INewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly MergeViewCheckedStateManager mCheckedStateManager;
        readonly ShowIncomingChangesFrom mShowIncomingChangesFrom;
        readonly PlasticNotifier mPlasticNotifier;
        readonly IMergeController mMergeController;
        /// <summary>
        /// Created per instance and handed to every tree build to resolve changeset comments.
        /// </summary>
        readonly IResolveChangeset mResolveChangeset = new ResolveChangeset();
        readonly bool mbIsIncomingMerge;
        readonly EnumMergeType mMergeType;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// The operations this class needs from the merge engine: the calculated source, result,
        /// conflicts and resolutions, plus calculate, process, merge-to and directory-conflict
        /// calls, all of which are invoked from the background or completion callbacks above.
        /// </summary>
        public interface IMergeController
        {
            MergeSource MergeSource { get; }
            MergeResult MergeResult { get; }
            ExplainMergeData ExplainMergeData { get; }
            MergeSolvedFileConflicts SolvedFileConflicts { get; }
            Dictionary<DirectoryConflict, DirectoryConflictResolveActions>
                ConflictsResolution{ get; }

            int GetPendingDirectoryConflicts();

            bool IsMergeTo();

            bool IsPendingChangesInWorkspaceCheckNeeded();

            void ProcessMerges(
                List<string> selectedPaths,
                MergeContributorType contributorType);

            bool HasPendingChangesInWorkspace();

            void CalculateMerge(
                bool bIsStartingMerge,
                bool bIsCalculatingFromAutoRefresh,
                INewIncomingChangesUpdater newIncomingChangesUpdater);

            bool SolveMergeToFileConflicts(
                List<string> selectedPaths,
                MergeContributorType contributorType);

            void SetMergeDialogParameters(MergeDialogParameters mergeParameters);

            bool HasMergeFinished();

            bool HasMergeToFinished();

            ClientMergeToResult ApplyMergeTo(string mergeComment);

            string GetTextForStatus();

            bool CanMerge();

            Codice.Client.BaseCommands.UpdateProgress GetProgress();

            MountPointWithPath GetRootMountPoint();

            int GetSolvedDirectoryConflicts();

            void DeleteMergeToFileConflictsLocalData();

            void ResolveDirectoryConflict(DirectoryConflictResolutionData data);

            MergeSource CalculateMergeSource(
                bool bIsStartingMerge);

            bool IsShelvesetMerge();

            void FilterShelvesetToApply(
                List<string> checkedPaths);
        }

        /// <summary>
        /// The UI surface this class drives: data and conflict updates, messages, the comment
        /// prompt, and the process and cancel buttons.
        /// </summary>
        public interface IMergeView
        {
            void UpdateData(
                MergeChangesTree mergeChangesTree,
                ExplainMergeData explainMergeData,
                MergeSolvedFileConflicts solvedFileConflicts,
                bool isIncomingMerge,
                bool isMergeTo,
                bool mergeHasFinished);

            void UpdateSolvedDirectoryConflicts();

            void UpdateSolvedFileConflicts(
                MergeSolvedFileConflicts solvedFileConflicts);

            void ShowMessage(
                string title, string message, bool isErrorMessage);

            string GetComments(out bool bCancel);

            void DisableProcessMergesButton();

            void ShowCancelButton();

            void HideCancelButton();

            void EnableMergeOptionButton();

            void DisableMergeOptionsButton();
        }
    }
}
