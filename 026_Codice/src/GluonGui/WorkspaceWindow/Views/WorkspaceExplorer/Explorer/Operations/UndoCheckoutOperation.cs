/*
 * Undoes the checkout of the given paths after a yes/no confirmation, running the undo on a
 * background waiter. The waiter is modal or not depending on isModalOperation. The progress
 * controls are shown before the work starts and hidden in the after-operation delegate, whatever
 * the outcome. Views are refreshed and endOperationDelegate runs only when the background call
 * raised no exception.
 */
using System;

using Codice;
using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class UndoCheckoutOperation
    {
        public static void UndoCheckout(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            string[] paths,
            bool isModalOperation,
            Action endOperationDelegate)
        {
            // Declining the question returns before any progress is shown or any thread is
            // started.
            if (!UserWantsToUndoCheckout())
                return;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UncheckoutStart));

            IThreadWaiter waiter = isModalOperation ?
                ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();

            waiter.Execute(
                        /*threadOperationDelegate*/ delegate ()
                            {
                                // Recurse applies the undo to the contents of directory paths, and
                                // ProcessSymlinks includes symlinks.
                                UndoCheckoutModifiers modifier =
                                    UndoCheckoutModifiers.Recurse
                                        | UndoCheckoutModifiers.ProcessSymlinks;

                                PlasticGui.Plastic.API.UndoCheckout(wkInfo, paths, null, modifier);
                            },
                        /*afterOperationDelegate*/ delegate ()
                            {
                                // Hiding progress comes before the exception check so the progress
                                // UI is cleared on failure too.
                                progressControls.HideProgress();

                                if (waiter.Exception != null)
                                {
                                    ExceptionsHandler.DisplayException(waiter.Exception);
                                    // On failure, no view is refreshed and endOperationDelegate is
                                    // not called.
                                    return;
                                }

                                // Each view that can show checkout state is reloaded so none of
                                // them shows the old status.
                                viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                                viewHost.RefreshView(ViewType.CheckinView);
                                viewHost.RefreshView(ViewType.IncomingChangesView);
                                viewHost.RefreshView(ViewType.SearchView);
                                viewHost.RefreshView(ViewType.LocksView);

                                if (endOperationDelegate != null)
                                    endOperationDelegate();
                            });
        }

        static bool UserWantsToUndoCheckout()
        {
            return GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoCheckoutTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoCheckoutQuestion));
        }
    }

}
