/*
 * Undoes pending workspace changes from the GUI: it asks the user to confirm, does the work on
 * worker threads and then refreshes the views. The public Undo first checks whether the working
 * changeset was deleted. If it was not, dependencies are searched, included and added before the
 * confirmed undo. If it was, the user is asked to undo everything, the candidates are merged into
 * the selection, and a workspace update follows the undo. PerformUndo wraps the checkout undo in a
 * workspace lock and a transaction. UndoUnchanged takes a shorter path for unchanged items.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Locks;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    internal class UndoOperation
    {
        /// <summary>
        /// Runs a normal workspace update that receives the undo's end and success callbacks; it is
        /// called only after an undo made while the working changeset is deleted.
        /// </summary>
        static void UpdateWorkspace(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IUpdateReport updateReport,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IWorkspaceModeNotificationUpdater worspaceModeNotificationUpdater,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            UpdateWorkspaceOperation updateWorkspaceOperation = new UpdateWorkspaceOperation(
                wkInfo,
                workspaceWindow,
                switcher,
                mergeViewLauncher,
                updateReport,
                newIncomingChangesUpdater,
                worspaceModeNotificationUpdater);

            updateWorkspaceOperation.Run(
                UpdateWorkspaceOperation.UpdateType.Normal,
                endOperationDelegate,
                successOperationDelegate);
        }

        /// <summary>
        /// True when the most recent PerformUndo failed with CannotPerformPartialUndoException; it
        /// stays true until the next PerformUndo or a call to ClearHasAllMergeChangesRequiredError.
        /// </summary>
        internal bool HasAllMergeChangesRequiredError
        {
            get { return mbHasAllMergeChangesRequiredError; }
        }

        internal UndoOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IViewSwitcher switcher,
            IPendingChangesView view,
            IProgressControls progressControls,
            IMergeViewLauncher mergeViewLauncher,
            IUpdateReport updateReport,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mView = view;
            mProgressControls = progressControls;
            mMergeViewLauncher = mergeViewLauncher;
            mUpdateReport = updateReport;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            // One dependencies handler, built with an undo-specific checker and the same view,
            // serves the search, include and add steps of every undo.
            mDependenciesHandler = new DependenciesHandler(
                mWkInfo, mView, new UndoChangesDependenciesChecker());
        }

        internal void ClearHasAllMergeChangesRequiredError()
        {
            mbHasAllMergeChangesRequiredError = false;
        }

        /// <summary>
        /// Neither callback runs if the user cancels or an error is shown; they run only after a
        /// successful undo, from AfterUndoOperation or from the workspace update.
        /// </summary>
        internal void Undo(List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates,
            int pendingMergeLinksCount,
            bool bKeepLocalChanges,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchingDependencies));

            // Set on the worker thread and read in the after delegate to choose between the normal
            // path and the deleted-changeset path.
            bool bIsLoadingDeletedChangeset = false;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    bIsLoadingDeletedChangeset = Plastic.API.IsWorkingChangesetDeleted(mWkInfo);

                    // With a deleted working changeset, the dependency search is skipped; that
                    // path undoes every candidate instead.
                    if (bIsLoadingDeletedChangeset)
                        return;

                    mDependenciesHandler.SearchDependencies(changesToUndo, dependenciesCandidates);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!bIsLoadingDeletedChangeset)
                    {
                        UndoWithDependencies(
                            changesToUndo,
                            pendingMergeLinksCount,
                            bKeepLocalChanges,
                            endOperationDelegate,
                            successOperationDelegate);
                        return;
                    }

                    // Whether any candidates exist chooses a warning text that also mentions
                    // unchecked changes; answering no cancels without running either callback.
                    if (!UsersWantsUndoAllForDeletedChangeset(dependenciesCandidates.Count > 0))
                        return;

                    changesToUndo.AddRange(dependenciesCandidates);
                    dependenciesCandidates = new List<ChangeInfo>(0);

                    // Calls the private overload with the deleted flag set to true, which skips
                    // the confirmation question already answered above.
                    Undo(
                        changesToUndo,
                        pendingMergeLinksCount,
                        bKeepLocalChanges,
                        bIsLoadingDeletedChangeset,
                        endOperationDelegate,
                        successOperationDelegate);
                }
            );
        }

        private bool UsersWantsUndoAllForDeletedChangeset(bool hasUncheckedChanges)
        {
            PlasticLocalization.Name messageKey = hasUncheckedChanges ?
                PlasticLocalization.Name.UndoWithDeletedChangesetWithUncheckedChangesMessage :
                PlasticLocalization.Name.UndoWithDeletedChangesetMessage;

            return GuiMessage.ShowYesNoMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                PlasticLocalization.GetString(messageKey),
                GuiMessage.GuiMessageType.Warning);
        }

        /// <summary>
        /// Returns without callbacks if the list is null or the user declines; otherwise the
        /// unchanged paths are undone on a worker thread.
        /// </summary>
        internal void UndoUnchanged(
            List<ChangeInfo> changesToUndo,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (changesToUndo == null)
                return;

            if (!UserWantsUndoUnchanged())
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingUnchanged));

            List<string> pathsToProceed = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    pathsToProceed = PerformUndoUnchanged(
                        mWkInfo, changesToUndo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The false flag gives the normal refresh and callbacks; a null result,
                    // meaning no eligible paths, makes AfterUndoOperation return early.
                    AfterUndoOperation(
                        changesToUndo, pathsToProceed, false,
                        endOperationDelegate, successOperationDelegate);
                }
            );
        }

        /// <summary>
        /// If IncludeDependencies returns false the undo stops; otherwise the dependencies are
        /// added to selectedItems on a worker thread, and that list goes on to the confirmed undo.
        /// </summary>
        void UndoWithDependencies(
            List<ChangeInfo> selectedItems,
            int pendingMergeLinksCount,
            bool bKeepLocalChanges,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (!mDependenciesHandler.IncludeDependencies(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton)))
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingDependencies));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mDependenciesHandler.AddDependenciesToSelectedItems(selectedItems);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    Undo(
                        selectedItems,
                        pendingMergeLinksCount,
                        bKeepLocalChanges,
                        false,
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        /// <summary>
        /// Shared by both paths; the confirmation reports the element count and switches to
        /// merge-link wording when pendingMergeLinksCount is not zero.
        /// </summary>
        void Undo(List<ChangeInfo> selectedItems,
            int pendingMergeLinksCount,
            bool bKeepLocalChanges,
            bool bIsLoadingDeletedChanageset,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (selectedItems == null)
                return;

            if (!bIsLoadingDeletedChanageset
                && !UserWantsUndo(selectedItems.Count, pendingMergeLinksCount))
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            List<string> pathsToProceed = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    pathsToProceed = PerformUndo(
                        mWkInfo, selectedItems, bKeepLocalChanges, bIsLoadingDeletedChanageset);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    AfterUndoOperation(
                        selectedItems, pathsToProceed, bIsLoadingDeletedChanageset,
                        endOperationDelegate, successOperationDelegate);

                    // Only the deleted-changeset path continues here: AfterUndoOperation returned
                    // before refreshing or running callbacks, so the workspace update receives
                    // them instead.
                    if (!bIsLoadingDeletedChanageset)
                        return;

                    UpdateWorkspace(
                        mWkInfo,
                        mWindow,
                        mSwitcher,
                        mMergeViewLauncher,
                        mUpdateReport,
                        mNewIncomingChangesUpdater,
                        mWorkspaceModeNotificationUpdater,
                        endOperationDelegate,
                        successOperationDelegate);
                }
            );
        }

        /// <summary>
        /// Returns the paths the undo covered, or null when the local-changes applier returns null;
        /// any exception rolls the transaction back and is rethrown to the waiter.
        /// </summary>
        List<string> PerformUndo(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> selectedItems,
            bool bKeepLocalChanges,
            bool bIsLoadingDeletedChangeset)
        {
            ITransactionManager transactionManager = TransactionManager.Get();

            // The order is lock, swap the branch resolver, then open the transaction; the finally
            // blocks reverse it, so the resolver is restored and the workspace unlocked even after
            // a rollback.
            transactionManager.LockWorkspace(mWkInfo, LockingOperationType.Undo);
            try
            {
                // Reset before each attempt so the flag reflects only this undo.
                mbHasAllMergeChangesRequiredError = false;
                // The previous resolver is kept so the outer finally block can put it back.
                IWorkingBranchIdResolver backupResolver = WorkingBranchResolverProvider.
                    SetCustomWorkingBranchResolver(
                        wkInfo, new WorkingWithoutBranchResolver());
                try
                {
                    transactionManager.CreateMainWorkspaceTransaction(wkInfo, LockingOperationType.Undo);
                    try
                    {
                        //We need to take into account the rename to undo for the parents of the selected object
                        //Also, in case of an undo private it is important to run GetLocalChanges after the 
                        //implicit hijacks reported in ApplyLocalChanges
                        LocalChangesApplierResult applierResult =
                            LocalChangesApplier.ApplyLocalChanges(
                                wkInfo, selectedItems, LocalChangesApplier.Operation.UndoCheckout);
                        // A null applier result makes the method return null, which
                        // AfterUndoOperation treats as nothing to refresh.
                        if (applierResult == null)
                            return null;

                        Plastic.API.UndoCheckout(
                            wkInfo,
                            applierResult.PendingChangesPaths,
                            applierResult.SkippedLocks,
                            bKeepLocalChanges,
                            bIsLoadingDeletedChangeset);

                        transactionManager.CommitMainWorkspaceTransaction(wkInfo);

                        return applierResult.PendingChangesPaths;
                    }
                    catch (Exception e)
                    {
                        // Only this exception type sets the flag read through
                        // HasAllMergeChangesRequiredError; the rollback happens before the
                        // exception is rethrown.
                        mbHasAllMergeChangesRequiredError = e is CannotPerformPartialUndoException;
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
                        throw;
                    }
                }
                finally
                {
                    WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(wkInfo, backupResolver);
                }
            }
            finally
            {
                transactionManager.UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Returns null when no selected item qualifies, so the caller skips the refresh; otherwise
        /// returns the paths the API reports.
        /// </summary>
        List<string> PerformUndoUnchanged(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> selectedItems)
        {
            List<string> undoUnchangedPaths =
                GetPathsToUndoUnchanged(selectedItems);

            if (undoUnchangedPaths.Count == 0)
                return null;

            return Plastic.API.UndoUnchanged(wkInfo, undoUnchangedPaths);
        }

        /// <summary>
        /// Items for which ContainsOther reports flags beyond Changed and CheckedOut are skipped;
        /// every other item adds its full path, so an empty result means nothing qualifies.
        /// </summary>
        static List<string> GetPathsToUndoUnchanged(List<ChangeInfo> selectedItems)
        {
            List<string> result = new List<string>();

            //Ignore these kind of grouped changes applied after update unchange
            //Changed/CheckedOut
            foreach (ChangeInfo item in selectedItems)
            {
                if (ChangeTypesOperator.ContainsOther(
                        item.ChangeTypes,
                        ChangeTypes.Changed | ChangeTypes.CheckedOut))
                {
                    continue;
                }

                result.Add(item.GetFullPath());
            }

            return result;
        }

        /// <summary>
        /// Null paths mean there is nothing to reflect, so no view is touched and no callback runs.
        /// </summary>
        void AfterUndoOperation(
            List<ChangeInfo> selectedItems,
            List<string> pathsToProceed,
            bool bIsLoadingDeletedChangeset,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (pathsToProceed == null)
                return;

            // Clears the undone items' check state and removes their paths from the pending checks
            // before any refresh.
            mView.CleanCheckedElements(selectedItems);
            mView.ClearChangesToCheck(pathsToProceed);

            // The merge view is disabled unless the incoming-changes view is the current one.
            if (!mSwitcher.IsIncomingChangesView())
                mSwitcher.DisableMergeView();

            // The deleted-changeset path stops here; its refresh and callbacks come from the
            // workspace update that follows.
            if (bIsLoadingDeletedChangeset)
                return;

            // The incoming-changes updater is optional; when present, it is given the current
            // time.
            if (mNewIncomingChangesUpdater != null)
                mNewIncomingChangesUpdater.Update(DateTime.Now);

            mWindow.RefreshView(ViewType.BranchExplorerView);
            mWindow.RefreshView(ViewType.ItemsView);
            mWindow.RefreshView(ViewType.PendingChangesView);

            // The end callback runs before the success callback, and each runs only when it is not
            // null.
            if (endOperationDelegate != null)
                endOperationDelegate();
            if (successOperationDelegate != null)
                successOperationDelegate();
        }

        bool UserWantsUndo(int elementsCount, int pendingMergeLinksCount)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                GetUndoRequestMessage(elementsCount, pendingMergeLinksCount),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));
        }

        bool UserWantsUndoUnchanged()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoUnchangedRequestMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));
        }

        /// <summary>
        /// Example: 1 element with no merge links gives the singular undo text; 3 elements with 2
        /// links give the plural merge-link text with 3 filled in.
        /// </summary>
        string GetUndoRequestMessage(int elementsCount, int pendingMergeLinksCount)
        {
            if (pendingMergeLinksCount == 0)
            {
                return elementsCount == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessageSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessagePlural, elementsCount);
            }

            return elementsCount == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoWithMergeLinkMessageSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoWithMergeLinkMessagePlural, elementsCount);
        }

        /// <summary>
        /// Written by PerformUndo on a worker thread and read through
        /// HasAllMergeChangesRequiredError.
        /// </summary>
        bool mbHasAllMergeChangesRequiredError;

        readonly DependenciesHandler mDependenciesHandler;
        readonly NewIncomingChangesUpdater mNewIncomingChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly IUpdateReport mUpdateReport;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesView mView;
        readonly IViewSwitcher mSwitcher;
        readonly IWorkspaceWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
    }
}
