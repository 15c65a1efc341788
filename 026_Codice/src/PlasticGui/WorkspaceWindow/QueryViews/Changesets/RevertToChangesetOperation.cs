/*
 * Reverts a workspace to a chosen changeset from the GUI. RevertTo loads the current changeset and
 * the paths of pending changes on a background waiter. If the workspace already sits on the target
 * changeset, it only offers to undo those changes. Otherwise UndoAndRevert asks to confirm the
 * revert, asks to undo any pending changes, undoes them, and then Revert runs a subtractive
 * interval cherry-pick merge from the current changeset to the target. Each step runs on a
 * ThreadWaiter whose after delegate hides progress and displays exceptions. The nested interfaces
 * let callers replace the status, undo and merge steps, and the nested classes forward to
 * GetStatus, UndoCheckoutOperation and MergeController.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public static class RevertToChangesetOperation
    {
        /// <summary>
        /// The three Action arguments may be null. beforeStartingOperationDelegate runs when an
        /// undo or revert step starts. endOperationDelegate runs when that step finishes, even on
        /// failure. successOperationDelegate runs only when the step throws nothing.
        /// </summary>
        public static void RevertTo(
             WorkspaceInfo wkInfo,
             IViewSwitcher switcher,
             IWorkspaceWindow workspaceWindow,
             IProgressControls progressControls,
             IGetStatusForWorkspace getStatusFromWorkspace,
             IUndoCheckoutOperation undoCheckoutOperation,
             IRevertToChangesetMergeController revertToChangesetMergeController,
             IGuiMessage guiMessage,
             ChangesetInfo targetChangesetInfo,
             Action beforeStartingOperationDelegate,
             Action endOperationDelegate,
             Action successOperationDelegate)
        {
            // One notifier is passed to both the undo and the revert steps, and their update
            // delegates show its Log as progress text.
            PlasticNotifier plasticNotifier = new PlasticNotifier();

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingPendingChanges));

            // These are filled on the background thread and read in the after delegate, which
            // returns early on an exception before reading them.
            ChangesetInfo currentChangesetInfo = null;
            List<string> paths = new List<string>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
                    // The current changeset id is read from the workspace and then expanded into a
                    // full ChangesetInfo, so its id can be compared with the target's.
                    long currentChangesetId = Plastic.API.GetCurrentChangesetOnWorkspace(wkInfo);

                    currentChangesetInfo = Plastic.API.GetChangesetInfoFromId(
                        repSpec,
                        currentChangesetId);

                    WorkspaceStatusResult wkStatus = getStatusFromWorkspace.
                        GetStatusForWorkspace(
                            wkInfo,
                            GetStatus.DefaultOptions(),
                            PendingChangesOptions.GetMovedMatchingOptions());

                    // Only the paths of the pending changes are kept, and they are the list that
                    // undo later works on.
                    paths = wkStatus.Changes.Select(x => x.Path).ToList();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Changesets are matched by id. For example, current 42 and target 42 take
                    // this branch, and with no pending paths the method returns without any
                    // message.
                    if (currentChangesetInfo.ChangesetId == targetChangesetInfo.ChangesetId)
                    {
                        if (!HasPendingChanges(paths))
                            return;

                        if (!AskForUndoConfirmation(paths.Count, guiMessage))
                            return;

                        Undo(
                            paths,
                            plasticNotifier,
                            undoCheckoutOperation,
                            progressControls,
                            beforeStartingOperationDelegate,
                            endOperationDelegate,
                            successOperationDelegate);
                        return;
                    }

                    // A different changeset takes the full flow, which shows the revert question
                    // before anything is undone.
                    UndoAndRevert(
                        paths,
                        currentChangesetInfo,
                        targetChangesetInfo,
                        plasticNotifier,
                        progressControls,
                        wkInfo,
                        switcher,
                        workspaceWindow,
                        undoCheckoutOperation,
                        revertToChangesetMergeController,
                        guiMessage,
                        beforeStartingOperationDelegate,
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        /// <summary>
        /// Undoes the given paths on a background waiter, and is used when the workspace is already
        /// on the target changeset.
        /// </summary>
        static void Undo(
            List<string> paths,
            PlasticNotifier plasticNotifier,
            IUndoCheckoutOperation undoCheckoutOperation,
            IProgressControls progressControls,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    undoCheckoutOperation.UndoPaths(paths, plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate()
                {
                    progressControls.HideProgress();

                    // The end delegate runs before the exception check, so it pairs with the
                    // before delegate even when the undo fails.
                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (successOperationDelegate != null)
                        successOperationDelegate();
                },
                /*updateProgressDelegate*/ delegate()
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        /// <summary>
        /// Two confirmations guard the revert. The revert warning comes first, and the undo
        /// question comes second only if pending changes exist. Declining either one returns with
        /// nothing changed.
        /// </summary>
        static void UndoAndRevert(
            List<string> paths,
            ChangesetInfo currentChangesetInfo,
            ChangesetInfo targetChangesetInfo,
            PlasticNotifier plasticNotifier,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            IViewSwitcher switcher,
            IWorkspaceWindow workspaceWindow,
            IUndoCheckoutOperation undoCheckoutOperation,
            IRevertToChangesetMergeController revertToChangesetMergeController,
            IGuiMessage guiMessage,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            bool hasUserAccepted = guiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRevertToChangesetTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertToChangesetWarning),
                PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));

            if (!hasUserAccepted)
                return;

            // With nothing pending, the undo question and undo step are skipped and the merge
            // starts straight away.
            if (!HasPendingChanges(paths))
            {
                Revert(
                    currentChangesetInfo,
                    targetChangesetInfo,
                    plasticNotifier,
                    progressControls,
                    wkInfo,
                    switcher,
                    workspaceWindow,
                    revertToChangesetMergeController,
                    beforeStartingOperationDelegate,
                    endOperationDelegate,
                    successOperationDelegate);
                return;
            }

            if (!AskForUndoConfirmation(paths.Count, guiMessage))
                return;

            // This undo step does not call the before or end delegates; those wrap only the Revert
            // call that follows it.
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    undoCheckoutOperation.UndoPaths(paths, plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate()
                {
                    progressControls.HideProgress();

                    // A failed undo stops the flow before Revert, so neither the before nor the
                    // end delegate is called.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Revert starts only from this after delegate, so the merge always begins
                    // after the undo has finished.
                    Revert(
                        currentChangesetInfo,
                        targetChangesetInfo,
                        plasticNotifier,
                        progressControls,
                        wkInfo,
                        switcher,
                        workspaceWindow,
                        revertToChangesetMergeController,
                        beforeStartingOperationDelegate,
                        endOperationDelegate,
                        successOperationDelegate);
                },
                /*updateProgressDelegate*/ delegate()
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        static bool HasPendingChanges(List<string> paths)
        {
            return paths.Count > 0;
        }

        /// <summary>
        /// Chooses the singular message when exactly one path is pending and the plural message
        /// formatted with the count otherwise, so 3 paths give the plural text with 3. Both callers
        /// check HasPendingChanges first, so a count of 0 never reaches this method.
        /// </summary>
        static bool AskForUndoConfirmation(
            int pathsCount,
            IGuiMessage guiMessage)
        {
            bool hasUserAccepted = guiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                pathsCount == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessageSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessagePlural, pathsCount),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));

            return hasUserAccepted;
        }

        /// <summary>
        /// Runs the merge controller on a background waiter with the notifier's Log as progress
        /// text. On success it switches the user to the refreshed pending changes view.
        /// </summary>
        static void Revert(
            ChangesetInfo currentChangesetInfo,
            ChangesetInfo targetChangesetInfo,
            PlasticNotifier plasticNotifier,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            IViewSwitcher switcher,
            IWorkspaceWindow workspaceWindow,
            IRevertToChangesetMergeController revertToChangesetMergeController,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate,
            Action successOperationDelegate)
        {
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CalculatingMerge));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    revertToChangesetMergeController.ProcessRevert(
                        wkInfo,
                        currentChangesetInfo,
                        targetChangesetInfo,
                        plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate()
                {
                    progressControls.HideProgress();

                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (successOperationDelegate != null)
                        successOperationDelegate();

                    // The view is refreshed before it is shown, so the switch lands on the result
                    // of the merge.
                    workspaceWindow.RefreshView(ViewType.PendingChangesView);
                    switcher.ShowPendingChanges();
                },
                /*updateProgressDelegate*/ delegate ()
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        public interface IGetStatusForWorkspace
        {
            WorkspaceStatusResult GetStatusForWorkspace(
                WorkspaceInfo wkInfo,
                WorkspaceStatusOptions options,
                MovedMatchingOptions matchingOptions);
        }

        public interface IUndoCheckoutOperation
        {
            void UndoPaths(
                List<string> paths,
                PlasticNotifier plasticNotifier);
        }

        public interface IRevertToChangesetMergeController
        {
            void ProcessRevert(
                WorkspaceInfo wkInfo,
                ChangesetInfo currentChangesetInfo,
                ChangesetInfo targetChangesetInfo,
                PlasticNotifier plasticNotifier);
        }

        public class GetStatusFromWorkspace : IGetStatusForWorkspace
        {
            public WorkspaceStatusResult GetStatusForWorkspace(
                WorkspaceInfo wkInfo,
                WorkspaceStatusOptions options,
                MovedMatchingOptions matchingOptions)
            {
                return GetStatus.ForWorkspace(
                    wkInfo, options, matchingOptions);
            }
        }

        public class UndoCheckout : IUndoCheckoutOperation
        {
            public void UndoPaths(
                List<string> paths,
                PlasticNotifier plasticNotifier)
            {
                UndoCheckoutOperation.UndoPaths(paths, plasticNotifier);
            }
        }

        public class RevertToChangesetMergeController :
            IRevertToChangesetMergeController
        {
            public void ProcessRevert(
                WorkspaceInfo wkInfo,
                ChangesetInfo currentChangesetInfo,
                ChangesetInfo targetChangesetInfo,
                PlasticNotifier plasticNotifier)
            {
                // Builds an IntervalCherrypickSubtractiveMerge between the current and target
                // changesets, with progress reported through the shared notifier.
                MergeController mergeController = new MergeController(
                    wkInfo,
                    currentChangesetInfo,
                    targetChangesetInfo,
                    EnumMergeType.IntervalCherrypickSubtractiveMerge,
                    false,
                    plasticNotifier,
                    null);

                // If pending changes remain, the method returns without merging and without an
                // exception, so Revert's after delegate takes its success path.
                if (mergeController.HasPendingChangesInWorkspace())
                    return;

                // The merge is calculated first, and the results are then processed with an empty
                // path list.
                mergeController.CalculateMerge(true, false, null);

                mergeController.ProcessMerges(new List<string>(), MergeContributorType.Merge);
            }
        }
    }
}
