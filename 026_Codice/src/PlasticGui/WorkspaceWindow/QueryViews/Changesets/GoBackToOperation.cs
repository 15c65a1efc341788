/*
 * Moves a workspace back to a chosen changeset, undoing its pending changes first when the user
 * agrees. GoBackTo reads the current changeset and the changed paths on a worker thread, then
 * picks a route on the UI side. If the workspace is already on the target, only Undo runs.
 * Otherwise UndoAndGoBack asks for confirmation, undoes if needed, and calls GoBack. GoBack
 * applies a subtractive interval cherry-pick merge from the current changeset to the target. Each
 * step runs through a ThreadWaiter and continues in its after-operation delegate.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public static class GoBackToOperation
    {
        public static void GoBackTo(
            WorkspaceInfo wkInfo,
            IViewSwitcher switcher,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            ChangesetInfo targetChangesetInfo,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            // One notifier is passed through every step, so progress from both the undo and the
            // merge is reported through its Log.
            PlasticNotifier plasticNotifier = new PlasticNotifier();

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingPendingChanges));

            // Both locals are assigned on the worker thread and read in the after-operation
            // delegate.
            ChangesetInfo currentChangesetInfo = null;
            List<string> paths = new List<string>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
                    long currentChangesetId = Plastic.API.GetCurrentChangesetOnWorkspace(wkInfo);

                    currentChangesetInfo = Plastic.API.GetChangesetInfoFromId(
                        repSpec, currentChangesetId);

                    // Status looks for added, deleted and moved items and splits
                    // modified-and-moved ones, plus whatever options the pending changes settings
                    // add.
                    WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.None;

                    statusOptions |= WorkspaceStatusOptions.FindAdded;
                    statusOptions |= WorkspaceStatusOptions.FindDeleted;
                    statusOptions |= WorkspaceStatusOptions.FindMoved;
                    statusOptions |= WorkspaceStatusOptions.SplitModifiedMoved;
                    statusOptions |= PendingChangesOptions.GetWorkspaceStatusOptions();

                    WorkspaceStatusResult wkStatus = GetStatus.ForWorkspace(
                        wkInfo, statusOptions,
                        PendingChangesOptions.GetMovedMatchingOptions());

                    // Only the paths are kept; they drive both the undo question and the undo
                    // itself.
                    paths = wkStatus.Changes.Select(x => x.Path).ToList();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();
                    // On failure the error is shown and nothing else runs, endOperationDelegate
                    // included.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // When the workspace is already on the target changeset no merge is needed, so
                    // the only possible work is undoing pending changes.
                    if (currentChangesetInfo.Equals(targetChangesetInfo))
                    {
                        if (!GoBackToOperation.HasPendingChanges(paths))
                            return;

                        if (!AskForUndoConfirmation(paths.Count))
                            return;

                        GoBackToOperation.Undo(
                            paths,
                            plasticNotifier,
                            progressControls,
                            endOperationDelegate,
                            successOperationDelegate);
                        return;
                    }

                    UndoAndGoBack(
                        paths,
                        currentChangesetInfo,
                        targetChangesetInfo,
                        plasticNotifier,
                        progressControls,
                        wkInfo,
                        switcher,
                        workspaceWindow,
                        endOperationDelegate,
                        successOperationDelegate);
                });
        }

        /// <summary>
        /// Undoes the given paths on a worker thread and shows the notifier's log as progress.
        /// </summary>
        static void Undo(
            List<string> paths,
            PlasticNotifier plasticNotifier,
            IProgressControls progressControls,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    UndoCheckoutOperation.UndoPaths(paths, plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();
                    // Runs before the exception check, so it is called after the undo whether or
                    // not the undo failed. successOperationDelegate runs only on success.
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
                /*showProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        /// <summary>
        /// Asks about going back first, then, if there are pending changes, about undoing them.
        /// Declining either question leaves the workspace untouched.
        /// </summary>
        static void UndoAndGoBack(
            List<string> paths,
            ChangesetInfo currentChangesetInfo,
            ChangesetInfo targetChangesetInfo,
            PlasticNotifier plasticNotifier,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            IViewSwitcher switcher,
            IWorkspaceWindow workspaceWindow,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            bool bConfirmed = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmGoBackToTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.GoBackToWarning),
                PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));

            if (!bConfirmed)
                return;

            // With nothing to undo, the merge starts at once and the undo question is not asked.
            if (!GoBackToOperation.HasPendingChanges(paths))
            {
                GoBack(
                    currentChangesetInfo,
                    targetChangesetInfo,
                    plasticNotifier,
                    progressControls,
                    wkInfo,
                    switcher,
                    workspaceWindow,
                    endOperationDelegate,
                    successOperationDelegate);
                return;
            }

            if (!AskForUndoConfirmation(paths.Count))
                return;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    UndoCheckoutOperation.UndoPaths(paths, plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // If the undo failed, the go-back merge is not attempted.
                    progressControls.HideProgress();
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    GoBack(
                        currentChangesetInfo,
                        targetChangesetInfo,
                        plasticNotifier,
                        progressControls,
                        wkInfo,
                        switcher,
                        workspaceWindow,
                        endOperationDelegate,
                        successOperationDelegate);
                },
                /*showProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        /// <summary>
        /// Any path reported by the status counts as a pending change.
        /// </summary>
        static bool HasPendingChanges(
            List<string> paths)
        {
            return paths.Count > 0;
        }

        /// <summary>
        /// A single path gets the singular message; any other count gets the plural one with the
        /// count filled in, for example 4.
        /// </summary>
        static bool AskForUndoConfirmation(int pathsCount)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                pathsCount == 1 ?
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndoRequestMessageSingular) :
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndoRequestMessagePlural, pathsCount),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));
        }

        /// <summary>
        /// Calculates and processes a subtractive interval cherry-pick merge between the current
        /// and target changesets, then refreshes and shows pending changes.
        /// </summary>
        static void GoBack(
            ChangesetInfo currentChangesetInfo,
            ChangesetInfo targetChangesetInfo,
            PlasticNotifier plasticNotifier,
            IProgressControls progressControls,
            WorkspaceInfo wkInfo,
            IViewSwitcher switcher,
            IWorkspaceWindow workspaceWindow,
            System.Action endOperationDelegate,
            System.Action successOperationDelegate)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CalculatingMerge));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    MergeController mergeCalc = new MergeController(
                        wkInfo,
                        currentChangesetInfo,
                        targetChangesetInfo,
                        EnumMergeType.IntervalCherrypickSubtractiveMerge,
                        false,
                        plasticNotifier,
                        null);

                    // If the controller still finds pending changes, the worker returns without
                    // merging. No exception is raised, so the after delegate still takes the
                    // success path.
                    if (mergeCalc.HasPendingChangesInWorkspace())
                        return;

                    mergeCalc.CalculateMerge(true, false, null);

                    List<string> paths = new List<string>();
                    mergeCalc.ProcessMerges(paths, MergeContributorType.Srcchangeset);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // endOperationDelegate is called only here and in Undo. Earlier exits in
                    // GoBackTo and UndoAndGoBack (errors, declined questions, nothing to undo)
                    // return without calling it.
                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (successOperationDelegate != null)
                        successOperationDelegate();

                    // Reached only when the worker raised no exception, so the view is refreshed
                    // and shown after a merge or a skipped merge, never after a failure.
                    workspaceWindow.RefreshView(ViewType.PendingChangesView);
                    switcher.ShowPendingChanges();
                },
                /*showProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }
    }
}
