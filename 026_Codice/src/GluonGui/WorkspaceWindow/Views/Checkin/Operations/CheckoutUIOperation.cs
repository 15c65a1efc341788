/*
 * Checks out pending changes in two background stages that share one progress display. Checkout
 * first searches dependencies of the chosen changes among the candidates. It then appends every
 * found dependency to the caller's list without asking the user. PerformCheckoutOperation applies
 * local changes to that expanded list, refreshes the check-in, explorer and locks views, and
 * passes the list to the end callback. A failure in either stage hides progress, shows the
 * exception through mGuiMessage and stops the chain.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;


namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public class CheckoutUIOperation
    {
        public CheckoutUIOperation(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            ViewHost viewHost,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            IProgressControls progressControls,
            Codice.Client.Common.GuiMessage.IGuiMessage guiMessage)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            // Each operation owns its handler, built with the apply-local-changes checker, so
            // found dependencies persist only between the search and add steps of one Checkout.
            mDependenciesHandler = new DependenciesHandler(
                wkInfo, dependenciesDialog, new ApplyLocalChangesDependenciesChecker());
        }

        public void Checkout(
            List<ChangeInfo> changesToCheckout,
            List<ChangeInfo> dependenciesCandidates,
            System.Action<List<ChangeInfo>> endOperationDelegate)
        {
            string progressText = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchingDependencies);

            mProgressControls.ShowProgress(progressText);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mDependenciesHandler.SearchDependencies(
                        changesToCheckout, dependenciesCandidates);

                    // progressText is captured by the delegates, so reassigning it here changes
                    // what the always-run delegate shows once the dependency search has finished.
                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ApplyingDependencies);
                    // Mutates changesToCheckout itself, which is the same list later handed to
                    // PerformCheckoutOperation and to endOperationDelegate.
                    mDependenciesHandler.AddDependenciesToSelectedItems(changesToCheckout);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.HideProgress();
                        ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                        return;
                    }

                    // Starts a second waiter from the completion delegate, after the dependency
                    // stage has succeeded.
                    PerformCheckoutOperation(
                        changesToCheckout, endOperationDelegate);
                },
                /*afterOperationAlwaysDelegate*/ delegate
                {
                    mProgressControls.ShowProgress(progressText);
                });
        }

        void PerformCheckoutOperation(
            List<ChangeInfo> selectedChanges,
            System.Action<List<ChangeInfo>> endOperationDelegate)
        {
            // An empty or null list ends the flow with progress hidden and without calling the end
            // callback.
            if (selectedChanges == null || selectedChanges.Count == 0)
            {
                mProgressControls.HideProgress();
                return;
            }

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingChanges));

            // Usage is recorded before the background work starts, so it is counted even if
            // applying the changes fails.
            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                "checkout");

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    LocalChangesApplier.ApplyLocalChanges(
                        mWkInfo,
                        selectedChanges,
                        LocalChangesApplier.Operation.ApplyLocalChanges);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(mGuiMessage, waiter.Exception);
                        return;
                    }

                    mViewHost.RefreshView(ViewType.CheckinView);
                    mViewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    mViewHost.RefreshView(ViewType.LocksView);

                    // The callback receives the list including any appended dependencies, not only
                    // the user's original selection.
                    if (endOperationDelegate != null)
                        endOperationDelegate(selectedChanges);
                });
        }

        /// <summary>
        /// Set once in the constructor and shared by both stages of every Checkout call on this
        /// instance.
        /// </summary>
        readonly Codice.CM.Common.WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly IProgressControls mProgressControls;
        readonly Codice.Client.Common.GuiMessage.IGuiMessage mGuiMessage;
        readonly DependenciesHandler mDependenciesHandler;
    }
}
