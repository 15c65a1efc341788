/*
 * Runs a checkin or a partial shelve from the UI as a chain of background steps, each started
 * through an IThreadWaiter and continued in its after-operation delegate. Checkin searches and
 * applies dependencies, CheckinWithLocalChanges applies local changes to get the paths, and
 * PerformCheckin runs the CheckinOperation and sorts the outcome into an error, file conflicts to
 * merge, other conflicts to filter and retry, or success. Every path that completes goes through
 * AfterCheckinOperation, which saves the comment, may undo shelved changes, and then calls Finish
 * to refresh views and invoke the end delegate. Values produced by the worker delegates reach the
 * after delegates through captured locals or ThreadSafeValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonGui;
using GluonGui.Dialog;

using CheckinChangesDependenciesChecker = Codice.Client.BaseCommands.CheckinChangesDependenciesChecker;

using ExceptionsHandler = Codice.Client.Common.Threading.ExceptionsHandler;
using CheckinOperation = Codice.Client.GameUI.Checkin.CheckinOperation;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    /// <summary>
    /// Holds no per-checkin state in fields; everything about one run lives in the locals captured
    /// by the delegates.
    /// </summary>
    public class CheckinUIOperation
    {
        /// <summary>
        /// Lists conflicts with a localized title, explanation and button; callers only compare the
        /// result against Result.Ok.
        /// </summary>
        public interface ICheckinConflictsDialog
        {
            Result Show(
                IList<CheckinConflict> conflicts,
                PlasticLocalization.Name dialogTitle,
                PlasticLocalization.Name dialogExplanation,
                PlasticLocalization.Name okButtonCaption);
        }
        /// <summary>
        /// Surface of the checkin view: the warning panel reports a missing changeset or the
        /// file-merge outcome, and ClearComments runs only after a conflict-free checkin.
        /// </summary>
        public interface ICheckinView
        {
            void ExpandWarningMessagePanel(string text);
            void CollapseWarningMessagePanel();
            void ClearComments();
        }

        /// <summary>
        /// Built in the constructor with a CheckinChangesDependenciesChecker and used only by
        /// Checkin.
        /// </summary>
        readonly DependenciesHandler mDependenciesHandler;

        readonly ICheckinConflictsDialog mCheckinConflictsDialog;
        readonly ICheckinView mCheckinView;
        /// <summary>
        /// Detailed upload progress: PerformCheckin shows it, refreshes it on every UI update tick
        /// and ends it when the checkin returns.
        /// </summary>
        readonly ICheckinProgress mCheckinProgress;

        /// <summary>
        /// Status line: each step sets its own text and hides it on errors or when the checkin
        /// returns.
        /// </summary>
        readonly IProgressControls mProgressControls;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly ViewHost mViewHost;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// External merge tool handed to MergeGluonFileConflict.Merge for each file conflict.
        /// </summary>
        readonly IToolLauncher mXMergeLauncher;
        /// <summary>
        /// Localized strings are read once per instance and reused by every progress calculation.
        /// </summary>
        readonly CheckinUploadProgressRender mProgressRender = new CheckinUploadProgressRender(
            PlasticLocalization.GetString(PlasticLocalization.Name.CheckinProgressMultiThreadUploading),
            PlasticLocalization.GetString(PlasticLocalization.Name.CheckinProgressMultiThreadNumOfBlocks),
            PlasticLocalization.GetString(PlasticLocalization.Name.CheckinProgressUploadingFiles),
            PlasticLocalization.GetString(PlasticLocalization.Name.CheckinProgressUploadingFileData),
            PlasticLocalization.GetString(PlasticLocalization.Name.CheckinProgressOf),
            PlasticLocalization.GetString(PlasticLocalization.Name.RemainingProgressMessage));

        public CheckinUIOperation(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            ICheckinConflictsDialog checkinConflictsDialog,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            ICheckinView checkinView,
            ICheckinProgress checkinProgress,
            IToolLauncher xMergeLauncher)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            mCheckinConflictsDialog = checkinConflictsDialog;
            mCheckinView = checkinView;
            mCheckinProgress = checkinProgress;
            mXMergeLauncher = xMergeLauncher;

            mDependenciesHandler = new DependenciesHandler(
                mWkInfo, dependenciesDialog, new CheckinChangesDependenciesChecker());
        }

        /// <summary>
        /// Entry point; endOperationDelegate runs only if the chain reaches Finish, never when a
        /// step fails or the user cancels a file merge.
        /// </summary>
        public void Checkin(
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            bool bKeepLock,
            bool bShelve,
            System.Action endOperationDelegate)
        {
            // Feature usage is tracked only for shelves.
            if (bShelve)
            {
                TrackFeatureUseEvent.For(
                    PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                    "create partial shelveset");
            }

            string progressText = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchingDependencies);
            mProgressControls.ShowProgress(progressText);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(

            /*threadOperationDelegate*/ delegate
            {
                // Both dependency steps work on changesToCheckin, and that same list is then
                // handed to CheckinWithLocalChanges.
                mDependenciesHandler.SearchDependencies(
                    changesToCheckin, dependenciesCandidates);

                // Written from the worker delegate; the UI update delegate shows whatever text is
                // current, so the label moves from searching to applying.
                progressText = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyingDependencies);

                mDependenciesHandler.AddDependenciesToSelectedItems(
                    changesToCheckin);
            },

            /*afterOperationDelegate*/ delegate
            {
                // A failure here stops the chain: no checkin is attempted and the end delegate is
                // not called.
                if (waiter.Exception != null)
                {
                    mProgressControls.HideProgress();

                    ExceptionsHandler.DisplayException(
                        mGuiMessage, waiter.Exception);
                    return;
                }

                CheckinWithLocalChanges(
                    changesToCheckin, comment,
                    bKeepLock, bShelve, endOperationDelegate);
            },

            /*uiUpdateDelegate*/ delegate
            {
                mProgressControls.ShowProgress(progressText);
            });
        }

        /// <summary>
        /// Applies local changes to the selected items and turns the result into the paths
        /// PerformCheckin checks in.
        /// </summary>
        public void CheckinWithLocalChanges(
            List<ChangeInfo> selectedItems,
            string comment,
            bool bKeepLock,
            bool bShelve,
            System.Action endOperationDelegate)
        {
            // With nothing selected, progress is hidden and the method returns without calling
            // endOperationDelegate.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mProgressControls.HideProgress();
                return;
            }

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLocalChanges));

            // Carries the paths from the worker delegate to the after delegate.
            ThreadSafeValue<string[]> pathsToCi = new ThreadSafeValue<string[]>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
            delegate
            {
                LocalChangesApplierResult localChangesApplierResult = LocalChangesApplier.ApplyLocalChanges(
                    mWkInfo, selectedItems, PlasticGui.WorkspaceWindow.PendingChanges.LocalChangesApplier.Operation.Checkin);

                // A null applier result produces null paths, which PerformCheckin receives as they
                // are.
                pathsToCi.Value = localChangesApplierResult == null ? null :
                    localChangesApplierResult.PendingChangesPaths.ToArray();
            },
            () =>
            {
                if (waiter.Exception != null)
                {
                    mProgressControls.HideProgress();
                    ExceptionsHandler.DisplayException(
                        mGuiMessage, waiter.Exception);
                    return;
                }

                PerformCheckin(
                    pathsToCi.Value,
                    comment,
                    bKeepLock,
                    bShelve,
                    null,
                    endOperationDelegate);
            });
        }

        /// <summary>
        /// conflictingChangesToFilter is null on the first call and holds the conflicts the user
        /// has accepted when the method calls itself to retry.
        /// </summary>
        void PerformCheckin(
            string[] paths,
            string comment,
            bool bKeepLock,
            bool bShelve,
            IList<CheckinConflict> conflictingChangesToFilter,
            System.Action endOperationDelegate)
        {
            // Fresh progress and operation objects per call, so a retry starts its progress from
            // zero.
            CheckinProgress ciProgress = new CheckinProgress();
            CheckinOperation ciOp = new CheckinOperation(
                mWkInfo, ciProgress,
                bKeepLock, bShelve);

            mCheckinProgress.ShowProgress();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    bShelve ? PlasticLocalization.Name.CheckingInForShelveProgress
                            : PlasticLocalization.Name.CheckingInProgress));

            //The progress state is used to calculate the remaining time
            //between update progress renders.
            //It needs to be in the scope of the class as the remaining time is calculated
            //between progress renders, but this way the remaining time is calculated only
            //among the progress for the upload network operation.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);

            // Written by the worker delegate and read by the after delegate; if Checkin throws,
            // checkinResult stays null.
            string logCheckinInIssueTrackerErrorMessage = null;
            CheckinTree checkinResult = null;
            // Conflicts are caught inside the worker so they never reach waiter.Exception; any
            // other exception does.
            ThreadSafeValue<CheckinConflictsException> conflictsError =
                new ThreadSafeValue<CheckinConflictsException>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                try
                {
                    checkinResult = ciOp.Checkin(
                        paths, comment,
                        conflictingChangesToFilter,
                        out logCheckinInIssueTrackerErrorMessage);
                }
                catch (CheckinConflictsException e)
                {
                    conflictsError.Value = e;
                }
            },
            () =>
            {
                // Progress is closed before any branch, so every outcome below starts with no
                // progress showing.
                mProgressControls.HideProgress();
                mCheckinProgress.EndProgress();

                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(
                        mGuiMessage, waiter.Exception);
                    // After a CmAfterTriggerException the error is shown but the after-checkin
                    // steps still run; any other exception ends the chain here.
                    if (!(waiter.Exception is CmAfterTriggerException))
                        return;

                    AfterCheckinOperation(comment, paths, bShelve, checkinResult, endOperationDelegate);
                    return;
                }

                // File conflicts take priority over other conflicts; if the user declines the
                // merge, the method returns without AfterCheckinOperation, so nothing is refreshed
                // and the end delegate is not called.
                if (ContainsFileConflicts(conflictsError.Value))
                {
                    bool userWantsToMergeFileConflicts = UserWantsToMergeFiles(
                        mCheckinConflictsDialog,
                        GetCheckinConflictsFromFileConflicts(
                            conflictsError.Value.Conflicts,
                            conflictsError.Value.FileConflicts));

                    if (userWantsToMergeFileConflicts)
                        RunFileMerges(
                            conflictsError.Value, comment, paths, bShelve, checkinResult, endOperationDelegate);

                    return;
                }

                // A conflict exception also leaves checkinResult null, so this warning appears
                // whenever conflicts stopped the checkin.
                if (checkinResult == null)
                {
                    mCheckinView.ExpandWarningMessagePanel(
                        PlasticLocalization.GetString(PlasticLocalization.Name.NoCsetCreatedWarning));
                }
                else
                {
                    mCheckinView.CollapseWarningMessagePanel();
                }

                // No conflicts means success, or a result with no changeset; either way the
                // comment box is cleared and the run finishes.
                if (conflictsError.Value == null)
                {
                    //Show the log checkin in issue tracker error message in a message box,
                    //so the user is aware that he/she checked in data but this operation failed.
                    if (!string.IsNullOrEmpty(logCheckinInIssueTrackerErrorMessage))
                        GuiMessage.ShowWarning(logCheckinInIssueTrackerErrorMessage);

                    mCheckinView.ClearComments();
                    AfterCheckinOperation(comment, paths, bShelve, checkinResult, endOperationDelegate);
                    return;
                }

                // Cancelling the dialog gives null and finishes with a null result; accepting
                // retries with the same paths, and the accepted conflicts are excluded.
                conflictingChangesToFilter = GetConflictingChangesToFilter(
                    mCheckinConflictsDialog, conflictsError.Value.Conflicts, conflictingChangesToFilter);
                if (conflictingChangesToFilter == null)
                {
                    AfterCheckinOperation(comment, paths, bShelve, checkinResult, endOperationDelegate);
                    return;
                }

                // Example: the first run reports A and B, the user accepts and the retry filters
                // [A, B]; if it then reports C, the list grows to [A, B, C] for the next retry.
                PerformCheckin(paths, comment, bKeepLock, bShelve, conflictingChangesToFilter, endOperationDelegate);
            },
            /*uiUpdateDelegate*/ delegate
            {
                // Called on each UI update; progressState persists across ticks so speed and
                // remaining time are measured between renders.
                ciOp.UpdateCurrentUploadBlock();
                CheckinProgressData checkingInProgressData = CheckinProgressDataCalculator.CalculateProgress(
                    ciProgress, progressState, mProgressRender, mWkInfo.ClientPath, bShelve);
                mCheckinProgress.RefreshProgress(checkingInProgressData);
            });
        }

        /// <summary>
        /// True only for a non-null exception carrying at least one file conflict.
        /// </summary>
        static bool ContainsFileConflicts(CheckinConflictsException conflictsError)
        {
            return conflictsError != null &&
                conflictsError.FileConflicts != null &&
                conflictsError.FileConflicts.Count > 0;
        }

        /// <summary>
        /// Merges each file conflict with the external tool, removes the merged ones from both
        /// lists in the exception, reports the outcome in the warning panel and finishes without
        /// checking in again.
        /// </summary>
        void RunFileMerges(
            CheckinConflictsException conflictsException,
            string comment, string[] paths, bool bShelve,
            CheckinTree checkinResult,
            System.Action endOperationDelegate)
        {
            bool bAllItemsWereMerged = true;
            List<GluonFileConflict> mergedFileConflicts = new List<GluonFileConflict>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                // One checker shared by every merge in this run.
                FileTypeChecker fileTypeChecker = new FileTypeChecker(
                    GlobalConfig.Instance, mWkInfo, true);

                foreach (GluonFileConflict fileConflict in conflictsException.FileConflicts)
                {
                    // Converts the repository path into a local path under the workspace client
                    // path.
                    string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                        mWkInfo.ClientPath, fileConflict.CmPath, Path.DirectorySeparatorChar);

                    if (!MergeGluonFileConflict.Merge(
                            mWkInfo,
                            MergeContributorType.MergeContributors,
                            fileConflict,
                            workspacePath,
                            fileTypeChecker,
                            mXMergeLauncher))
                    {
                        // A failed merge is remembered but the loop moves on to the next conflict.
                        bAllItemsWereMerged = false;
                        continue;
                    }

                    mergedFileConflicts.Add(fileConflict);
                }

                // With nothing merged, both lists in the exception stay as they were.
                if (mergedFileConflicts.Count == 0)
                    return;

                // Walks backwards so RemoveAt does not shift indices that are still to be visited.
                for (int i = conflictsException.Conflicts.Count - 1; i >= 0; i--)
                {
                    if (IsMergedFileConflict(conflictsException.Conflicts[i], mergedFileConflicts))
                    {
                        conflictsException.Conflicts.RemoveAt(i);
                    }
                }

                foreach (GluonFileConflict fileConflict in mergedFileConflicts)
                    conflictsException.FileConflicts.Remove(fileConflict);
            },
            /*afterOperationDelegate*/ delegate
            {
                // On failure only the error is shown; AfterCheckinOperation is skipped.
                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                    return;
                }

                // Later checks override earlier ones: with 3 conflicts, 0 merged gives No, 2
                // merged gives Some, and 3 merged gives All.
                PlasticLocalization.Name nameMessageToLog = PlasticLocalization.Name.NoFileConflictsWereMergedWarning;

                if (mergedFileConflicts.Count > 0)
                    nameMessageToLog = PlasticLocalization.Name.SomeFileConflictsWereMergedWarning;

                if (bAllItemsWereMerged)
                    nameMessageToLog = PlasticLocalization.Name.AllFileConflictsWereMergedWarning;

                mCheckinView.ExpandWarningMessagePanel(
                    PlasticLocalization.GetString(nameMessageToLog));

                AfterCheckinOperation(comment, paths, bShelve, checkinResult, endOperationDelegate);
            });
        }

        /// <summary>
        /// A conflict matches when both its item id and its mount id equal those of a merged file
        /// conflict.
        /// </summary>
        static bool IsMergedFileConflict(
            CheckinConflict conflict,
            List<GluonFileConflict> mergedFileConflicts)
        {
            foreach (var fileConflict in mergedFileConflicts)
            {
                if (conflict.ItemId.Equals(fileConflict.ItemId) &&
                    conflict.Mount.Id.Equals(fileConflict.Mount.Id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one entry per file conflict, in file-conflict order, using the same
        /// item-and-mount match; List.Find yields null when nothing matches, so such an entry is
        /// null.
        /// </summary>
        static List<CheckinConflict> GetCheckinConflictsFromFileConflicts(
            List<CheckinConflict> conflicts,
            List<GluonFileConflict> gluonFileConflicts)
        {
            var checkinConflicts = new List<CheckinConflict>();
            for (int i = 0; i < gluonFileConflicts.Count; i++)
            {
                checkinConflicts.Add(conflicts.Find(
                    c => c.ItemId.Equals(gluonFileConflicts[i].ItemId) &&
                         c.Mount.Id.Equals(gluonFileConflicts[i].Mount.Id)));
            }
            return checkinConflicts;
        }

        /// <summary>
        /// Shows the conflicts with the merge caption; true only if the dialog returns Result.Ok.
        /// </summary>
        static bool UserWantsToMergeFiles(
            ICheckinConflictsDialog checkinConflictsDialog,
            List<CheckinConflict> conflicts)
        {
            return checkinConflictsDialog.Show(
                conflicts,
                PlasticLocalization.Name.CheckinConflictsToMergeTitle,
                PlasticLocalization.Name.CheckinConflictsToMergeExplanation,
                PlasticLocalization.Name.MergeButton) == Result.Ok;
        }

        /// <summary>
        /// Returns null if the user does not confirm; on the first round it returns the dialog's
        /// list itself, and on later rounds it appends to the existing filter list and returns that
        /// same list.
        /// </summary>
        static IList<CheckinConflict> GetConflictingChangesToFilter(
            ICheckinConflictsDialog checkinConflictsDialog,
            IList<CheckinConflict> checkinConflicts,
            IList<CheckinConflict> conflictingChangesToFilter)
        {
            if (checkinConflictsDialog.Show(
                checkinConflicts,
                PlasticLocalization.Name.CheckinConflictsTitle,
                PlasticLocalization.Name.CheckinConflictsExplanation,
                PlasticLocalization.Name.OkButton) != Result.Ok)
                return null;

            if (conflictingChangesToFilter == null)
                return checkinConflicts;

            foreach (CheckinConflict checkinConflict in checkinConflicts)
                conflictingChangesToFilter.Add(checkinConflict);
            return conflictingChangesToFilter;
        }

        /// <summary>
        /// Ends every completed path: saves the comment, asks about undoing only for a shelve that
        /// produced a result, and otherwise goes straight to Finish.
        /// </summary>
        void AfterCheckinOperation(
            string comment,
            string[] paths,
            bool bShelve,
            CheckinTree checkinResult,
            System.Action endOperationDelegate)
        {
            SaveCheckinComment(comment);

            if (bShelve && checkinResult != null && UserWantsUndoChangesAfterShelve())
            {
                UndoChangesAndFinish(paths, checkinResult, endOperationDelegate);
                return;
            }

            Finish(bShelve, checkinResult, endOperationDelegate);
        }

        /// <summary>
        /// Refreshes views, shows the shelve spec for a created shelve, then invokes the end
        /// delegate if one was given.
        /// </summary>
        void Finish(bool bShelve, CheckinTree checkinResult, System.Action endOperationDelegate)
        {
            RefreshCheckinViews(bShelve);

            if (bShelve && checkinResult != null)
                mProgressControls.ShowSuccess(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShelveCreatedMessage,
                    GetCreatedShelveSpec(checkinResult)));

            if (endOperationDelegate != null)
                endOperationDelegate.Invoke();
        }

        /// <summary>
        /// The shelves view is refreshed only for shelves; the other five views always are.
        /// </summary>
        void RefreshCheckinViews(bool bShelve)
        {
            if (bShelve)
                mViewHost.RefreshView(ViewType.ShelvesView);

            mViewHost.RefreshView(ViewType.CheckinView);
            mViewHost.RefreshView(ViewType.UndeleteView);
            mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
            mViewHost.RefreshView(ViewType.HistoryView);
            mViewHost.RefreshView(ViewType.LocksView);
        }

        /// <summary>
        /// Stored under the "CheckinView" key per workspace id, with the history length taken from
        /// the GUI config.
        /// </summary>
        void SaveCheckinComment(string value)
        {
            RecentCommentsSettings.SaveRecentComment(
                PlasticGuiConfig.GetConfigFile(),
                "CheckinView",
                mWkInfo.Id,
                PlasticGuiConfig.Get().Configuration.CommentsHistorySize,
                value);
        }

        /// <summary>
        /// Undoes the shelved paths on a worker; on failure the error is shown and Finish is
        /// skipped, so views are not refreshed and the end delegate is not called.
        /// </summary>
        void UndoChangesAndFinish(string[] paths, CheckinTree checkinResult, System.Action endOperationDelegate)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                PlasticGui.Plastic.API.UndoShelvedChanges(mWkInfo, paths);
            },
            /*afterOperationDelegate*/ delegate
            {
                mProgressControls.HideProgress();

                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }
                // Passes true because this is only reached from the shelve path.
                Finish(true, checkinResult, endOperationDelegate);
            });
        }

        /// <summary>
        /// Example: a CreatedChangesetId of -5 gives "sh:5@" followed by the repository spec, and
        /// the mount spec is then appended.
        /// </summary>
        static string GetCreatedShelveSpec(
            CheckinTree checkinResult)
        {
            string shelveSpec = string.Format(
                "{0}{1}@{2}",
                "sh:",
                Math.Abs(checkinResult.CreatedChangesetId),
                checkinResult.RepInfo.GetRepSpec());
            return ChangesetMountSpec.AppendMountSpec(
                shelveSpec, checkinResult.Mount);
        }

        /// <summary>
        /// Yes/no question whose confirm button reads Undo; true when the user confirms.
        /// </summary>
        static bool UserWantsUndoChangesAfterShelve()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesAfterShelveRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesAfterShelveRequestMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));
        }
    }
}
