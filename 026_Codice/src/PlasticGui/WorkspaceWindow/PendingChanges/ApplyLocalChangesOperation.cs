/*
 * Applies the selected local changes in three chained stages, each run on a waiter with progress
 * shown and hidden around it. First it searches dependencies among the unselected local changes.
 * Then, if IncludeDependencies returns true, it adds them to the selection. Finally it applies the
 * changes through LocalChangesApplier and refreshes the views. Each stage starts only from the
 * completion delegate of the one before it. An exception in any stage is displayed and ends the
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class ApplyLocalChangesOperation
    {
        public ApplyLocalChangesOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IPendingChangesView pendingChanges,
            IProgressControls progressControls,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mProgressControls = progressControls;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;

            mDependenciesHandler = new DependenciesHandler(
                wkInfo,
                pendingChanges,
                new ApplyLocalChangesDependenciesChecker());
        }

        public void ApplyLocalChanges(
            List<ChangeInfo> selectedChanges,
            List<ChangeInfo> allChanges,
            Action<List<ChangeInfo>> endOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchingDependencies));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // Candidates are computed on the calling thread before the background search, from the
            // lists as they are at call time.
            List<ChangeInfo> candidates = ApplyChangesCandidateCalculator
                .GetDependenciesCandidates(selectedChanges, allChanges);

            waiter.Execute(
                delegate
                {
                    mDependenciesHandler.SearchDependencies(
                        selectedChanges, candidates);
                },
                delegate
                {
                    // Progress is hidden before the exception check, so a failed search still
                    // clears the indicator.
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // This call only starts the next stage's waiter. endOperationDelegate
                    // therefore runs once the dependency stage has been started or declined,
                    // before the changes are actually applied.
                    ApplyLocalChangesWithDependencies(selectedChanges);

                    if (endOperationDelegate != null)
                        endOperationDelegate(selectedChanges);
                });
        }

        void ApplyLocalChangesWithDependencies(List<ChangeInfo> selectedChanges)
        {
            bool bEnd = false;
            // A false result ends the chain, and nothing is applied.
            if (!mDependenciesHandler.IncludeDependencies(
                PlasticLocalization.GetString(PlasticLocalization.Name.Apply)))
            {
                bEnd = true;
            }
            if (bEnd) return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingDependencies));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    mDependenciesHandler.AddDependenciesToSelectedItems(selectedChanges);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Reached only after dependencies were added without error.
                    PerformApplyLocalChangesOperation(selectedChanges);
                });
        }

        void PerformApplyLocalChangesOperation(List<ChangeInfo> selectedChanges)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ApplyingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    LocalChangesApplier.ApplyLocalChanges(
                        mWkInfo,
                        selectedChanges,
                        LocalChangesApplier.Operation.ApplyLocalChanges);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The incoming-changes updater is optional and may be null.
                    if (mNewIncomingChangesUpdater != null)
                        mNewIncomingChangesUpdater.Update(DateTime.Now);

                    // Refreshes the branch explorer, pending changes and items views only after a
                    // successful apply.
                    mWindow.RefreshView(ViewType.BranchExplorerView);
                    mWindow.RefreshView(ViewType.PendingChangesView);
                    mWindow.RefreshView(ViewType.ItemsView);
                });
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceWindow mWindow;
        IProgressControls mProgressControls;
        NewIncomingChangesUpdater mNewIncomingChangesUpdater;
        DependenciesHandler mDependenciesHandler;
    }
}
