/*
 * Checks files out of the workspace, either directly or after adding a lock rule for a single
 * file. Each operation shows progress and runs the server call in a worker delegate. A second
 * delegate then hides progress and either reports the exception or refreshes the affected views.
 * AddLockRuleAndCheckout first asks whether the file is already lockable; if it is, it hands off
 * to Checkout. Otherwise it validates with a dry run, and DoAddLockRuleAndCheckout asks the user
 * for the rule data, then adds the rule and checks the file out. Values computed in a worker
 * delegate reach its completion delegate through captured locals.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.EventTracking;

using PlasticGui.WorkspaceWindow.Items.LockRules;
using PlasticGui.WorkspaceWindow.PendingChanges;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class CheckoutOperation
    {
        public static void Checkout(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            List<string> paths,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            // An empty selection returns before anything is tracked, shown or sent to the server.
            if (paths.Count == 0)
                return;

            TrackFeatureUseEvent.For(
                Plastic.API.GetRepositorySpec(wkInfo),
                "checkout");

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutProgress));

            // The first delegate does the server work; the second runs afterwards and reads
            // waiter.Exception, which is how a failure in the first one is detected.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.Checkout(paths.ToArray(), CheckoutModifiers.ProcessSymlinks);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden before the exception check, so it is cleared on both
                    // success and failure.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The updater and the items view may be null and are updated only when
                    // supplied, whereas window is always used.
                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(DateTime.Now);

                    if (itemsView != null)
                        itemsView.RefreshAndSelect(paths);

                    window.RefreshView(ViewType.BranchExplorerView);
                    window.RefreshView(ViewType.PendingChangesView);
                    window.RefreshView(ViewType.HistoryView);
                    window.RefreshView(ViewType.LocksView);

                    // The optional end callback runs only after a successful checkout, never after
                    // an error.
                    if (endOperationDelegate != null)
                        endOperationDelegate();
                });
        }

        public static void AddLockRuleAndCheckout(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            IGetLockRuleDataDialog dialog,
            GuiMessage.IGuiMessage guiMessage,
            string fullPath,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            // A null or empty path ends the operation before any progress is shown.
            if (string.IsNullOrEmpty(fullPath))
                return;

            // Maps the local full path to its repository-side form using the workspace root
            // wkInfo.ClientPath; the lock-rule checks and the dialog use this form, while the
            // checkout itself uses fullPath.
            string serverPath = WorkspacePath.ClientToCM(fullPath, wkInfo.ClientPath);

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckingLockRulesProgress));

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            // Declared outside the delegates so the worker can set them and the completion
            // delegate can read them; dryRunResult starts as Failure and is reassigned only when
            // the file is not already lockable.
            bool bIsLockable = false;
            CheckAddLockRule.DryRunResult dryRunResult = CheckAddLockRule.DryRunResult.Failure;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    bIsLockable = CheckAddLockRule.IsFileLockable(repSpec, serverPath);

                    // A file that is already lockable needs no new rule, so the dry run is
                    // skipped.
                    if (bIsLockable)
                        return;

                    dryRunResult = CheckAddLockRule.TryExecuteDryRun(repSpec);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Lockable file: a plain checkout of that one path, with no end callback.
                    if (bIsLockable)
                    {
                        Checkout(window, itemsView, progressControls,
                            new List<string> { fullPath }, newIncomingChangesUpdater, null, wkInfo);
                        return;
                    }

                    // Any dry-run result other than Success shows an error and stops before the
                    // rule dialog opens.
                    if (dryRunResult != CheckAddLockRule.DryRunResult.Success)
                    {
                        CheckAddLockRule.ShowError(dryRunResult, repSpec, guiMessage);
                        return;
                    }

                    DoAddLockRuleAndCheckout(
                        window,
                        itemsView,
                        progressControls,
                        dialog,
                        repSpec,
                        serverPath,
                        fullPath,
                        newIncomingChangesUpdater);
                });
        }

        static void DoAddLockRuleAndCheckout(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            IGetLockRuleDataDialog dialog,
            RepositorySpec repSpec,
            string serverPath,
            string fullPath,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            // A false Result ends the operation without adding a rule or checking anything out.
            LockRuleData lockRuleData = dialog.GetLockRuleData(serverPath);

            if (!lockRuleData.Result)
                return;

            List<string> paths = new List<string> { fullPath };

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutProgress));

            TrackFeatureUseEvent.For(repSpec,
                "lock and checkout");

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The rule is added before the checkout in the same delegate, so if adding it
                    // throws, the checkout is never attempted and the completion delegate shows
                    // the error.
                    Plastic.API.AddLockRule(repSpec, lockRuleData.Rule, false);
                    Plastic.API.Checkout(paths.ToArray(), CheckoutModifiers.ProcessSymlinks);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Unlike Checkout, this path refreshes only the branch explorer and pending
                    // changes views and has no end callback.
                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(DateTime.Now);

                    itemsView.RefreshAndSelect(paths);

                    window.RefreshView(ViewType.BranchExplorerView);
                    window.RefreshView(ViewType.PendingChangesView);
                });
        }
    }
}
