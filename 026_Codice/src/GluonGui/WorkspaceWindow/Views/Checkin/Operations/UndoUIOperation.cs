/*
 * Undoes pending changes through a chain of three background steps with user decisions in between.
 * Undo searches dependencies, then UndoWithDependencies asks whether to include them and appends
 * them to the selection. The private Undo asks for a yes/no confirmation, then PerformUndo runs
 * the undo under a workspace lock and a main workspace transaction. Success refreshes the
 * check-in, explorer, incoming-changes and locks views and runs the end callback; a failure at any
 * step hides progress, shows the exception and stops the chain. The DependenciesHandler is built
 * with the undo checker and carries the found dependencies between steps.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;


namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public class UndoUIOperation
    {
        public UndoUIOperation(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            ViewHost viewHost,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            IProgressControls progressControls)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mDependenciesHandler = new DependenciesHandler(
                mWkInfo, dependenciesDialog, new UndoChangesDependenciesChecker());
        }

        public void Undo(
            List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates,
            System.Action endOperationDelegate)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchingDependencies));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Stores the result in mDependenciesHandler for the next step, which starts
                    // from the completion delegate.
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

                    UndoWithDependencies(changesToUndo, endOperationDelegate);
                });
        }

        void UndoWithDependencies(
            List<ChangeInfo> selectedItems, System.Action endOperationDelegate)
        {
            // Declining the dependency dialog cancels the whole undo; progress is already hidden
            // by the caller's completion delegate.
            if (!mDependenciesHandler.IncludeDependencies())
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingDependencies));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs on a worker thread and grows selectedItems in place, so the
                    // confirmation count below includes the added dependencies.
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

                    Undo(selectedItems, endOperationDelegate);
                });
        }

        void Undo(List<ChangeInfo> selectedItems, System.Action endOperationDelegate)
        {
            // An empty selection ends silently, without the question and without the end callback.
            if (selectedItems == null || selectedItems.Count == 0)
                return;

            // The count picks the text: 1 item uses the singular message, and 3 items use the
            // plural message formatted with 3.
            if (!GuiMessage.ShowYesNoQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequest),
                    selectedItems.Count == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessageSingular) :
                        PlasticLocalization.GetString(PlasticLocalization.Name.UndoRequestMessagePlural, selectedItems.Count)))
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    PerformUndo(mWkInfo, selectedItems);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mViewHost.RefreshView(ViewType.CheckinView);
                    mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    mViewHost.RefreshView(ViewType.IncomingChangesView);
                    mViewHost.RefreshView(ViewType.LocksView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                });
        }

        /// <summary>
        /// Nests three guards so each acquired resource is released in reverse order. The workspace
        /// lock is taken first and released in the outermost finally. The working branch resolver
        /// is swapped next and restored in the middle finally. The transaction is created last and
        /// rolled back if anything inside it throws.
        /// </summary>
        void PerformUndo(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            List<ChangeInfo> selectedItems)
        {
            Codice.Client.Commands.ITransactionManager transactionManager =
                Codice.CM.WorkspaceServer.TransactionManager.Get();

            transactionManager.LockWorkspace(
                mWkInfo, Codice.CM.Common.LockingOperationType.Undo);
            try
            {
                // The previous resolver is returned so the finally block below can put it back.
                Codice.Client.Commands.IWorkingBranchIdResolver customIdResolver =
                    Codice.CM.WorkspaceServer.WorkingBranchResolverProvider.SetCustomWorkingBranchResolver(
                        wkInfo,
                        new Codice.Client.Common.WorkingWithoutBranchResolver());
                try
                {
                    transactionManager.CreateMainWorkspaceTransaction(
                         wkInfo, Codice.CM.Common.LockingOperationType.Undo);
                    try
                    {

                        LocalChangesApplierResult localChangesResult =
                            LocalChangesApplier.ApplyLocalChanges(
                                wkInfo,
                                selectedItems,
                                LocalChangesApplier.Operation.UndoCheckout);

                        // A null result skips the UndoCheckout call and the commit; the finally
                        // blocks still restore the resolver and unlock the workspace.
                        if (localChangesResult == null)
                            return;

                        // Undoes only the paths reported by the local-changes step, passing along
                        // the locks it skipped.
                        PlasticGui.Plastic.API.UndoCheckout(
                            wkInfo,
                            localChangesResult.PendingChangesPaths,
                            localChangesResult.SkippedLocks,
                            false,
                            false);

                        transactionManager.CommitMainWorkspaceTransaction(wkInfo);
                    }
                    catch
                    {
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
                        // Rethrowing after rollback lets the waiter capture the exception so the
                        // completion delegate displays it.
                        throw;
                    }
                }
                finally
                {
                    Codice.CM.WorkspaceServer.WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(
                        wkInfo, customIdResolver);
                }
            }
            finally
            {
                transactionManager.UnlockWorkspace(wkInfo);
            }
        }

        readonly Codice.CM.Common.WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly IProgressControls mProgressControls;

        readonly DependenciesHandler mDependenciesHandler;
    }
}
