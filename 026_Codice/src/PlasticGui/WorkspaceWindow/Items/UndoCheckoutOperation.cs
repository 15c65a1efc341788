/*
 * Undoes pending changes on a set of paths after the user confirms. Run asks the question, shows
 * progress and runs UndoPaths on a worker through ThreadWaiter. When that ends, the completion
 * delegate hides progress and either shows the exception, or refreshes the updater, the items view
 * and four workspace views before calling endOperationDelegate. UndoPaths locks the workspace,
 * swaps its working-branch resolver, and runs a checkout plus undo inside a main workspace
 * transaction, releasing each of these in reverse order.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class UndoCheckoutOperation
    {
        public static void Run(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            List<string> paths,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate)
        {
            // With nothing selected there is no prompt and no work.
            if (paths == null || paths.Count == 0)
                return;

            // One path gets the singular message; more paths pass the count to the plural one.
            bool accepted = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                paths.Count == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessageSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessagePlural, paths.Count),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));

            if (!accepted)
                return;

            // The notifier is passed to UndoCheckout on the worker, and its Log is what the
            // progress handler displays.
            PlasticNotifier plasticNotifier = new PlasticNotifier();

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.UncheckoutStart));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    UndoPaths(paths, plasticNotifier);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // On failure, the refreshes and endOperationDelegate are all skipped.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(DateTime.Now);

                    if (itemsView != null)
                        itemsView.RefreshAndSelect(paths);

                    // These four views are refreshed whether or not an items view was given.
                    window.RefreshView(ViewType.BranchExplorerView);
                    window.RefreshView(ViewType.PendingChangesView);
                    window.RefreshView(ViewType.HistoryView);
                    window.RefreshView(ViewType.LocksView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                },
                /*progressOperationHandler*/ delegate
                {
                    progressControls.ShowProgress(plasticNotifier.Log);
                });
        }

        internal static void UndoPaths(List<string> paths, PlasticNotifier plasticNotifier)
        {
            // The workspace is resolved from the first path and then used for every path.
            WorkspaceInfo wkInfo = Plastic.API.GetWorkspaceFromPath(paths[0]);

            ITransactionManager transactionManager = TransactionManager.Get();

            // The lock is taken first and released in the outermost finally, so it is freed even
            // when the resolver swap or the transaction fails.
            transactionManager.LockWorkspace(wkInfo, LockingOperationType.Undo);

            try
            {
                // The previous resolver returned here is put back in the finally below.
                IWorkingBranchIdResolver workingBranchIdRevolver =
                    WorkingBranchResolverProvider.SetCustomWorkingBranchResolver(
                        wkInfo, new WorkingWithoutBranchResolver());
                try
                {
                    transactionManager.CreateMainWorkspaceTransaction(wkInfo, LockingOperationType.Undo);
                    try
                    {
                        CheckoutModifiers checkoutModifiers =
                            CheckoutModifiers.ProcessSymlinks |
                            CheckoutModifiers.SkipLock |
                            CheckoutModifiers.SkipUnderModifiableXlinkCheck |
                            CheckoutModifiers.SkipTriggersExecution |
                            CheckoutModifiers.IgnoreFailed;

                        UndoCheckoutModifiers undoCheckoutModifiers =
                            UndoCheckoutModifiers.Recurse | UndoCheckoutModifiers.ProcessSymlinks;

                        // The paths are checked out first, skipping xlink checks and triggers,
                        // so that the undo that follows applies to changed paths too. A path that
                        // cannot be checked out (deleted, already checked out, or locked in
                        // another workspace) is skipped instead of failing the whole undo.
                        Plastic.API.Checkout(
                            paths.ToArray(),
                            checkoutModifiers);

                        // The undo runs on the same path array right after the checkout, inside
                        // the same transaction.
                        Plastic.API.UndoCheckout(
                            wkInfo,
                            paths.ToArray(),
                            plasticNotifier,
                            undoCheckoutModifiers);

                        transactionManager.CommitMainWorkspaceTransaction(wkInfo);
                    }
                    catch
                    {
                        // Any failure in the checkout, the undo or the commit rolls the
                        // transaction back, and the rethrow passes the original exception out of
                        // UndoPaths.
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
                        throw;
                    }
                }
                finally
                {
                    WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(
                        wkInfo, workingBranchIdRevolver);
                }
            }
            finally
            {
                transactionManager.UnlockWorkspace(wkInfo);
            }
        }
   }
}
