/*
 * Adds workspace paths to version control through the Plastic API on a background waiter, then
 * refreshes the explorer, checkin and incoming changes views. It adds private parent directories
 * and checks out parents too. The recurse flag controls both descending into directories and
 * searching them for private paths. A failure is shown through the message handler instead of
 * refreshing.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.BaseCommands;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class AddOperation
    {
        public static void Add(
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string[] paths,
            bool bRecurse,
            System.Action endOperationDelegate)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.AddProgress));

            AddOptions options = new AddOptions();
            options.AddPrivateParents = true;
            options.CheckoutParent = true;
            options.Recurse = bRecurse;
            // Private paths are searched for only in a recursive add, so a non-recursive add of a
            // directory does not look inside it.
            options.SearchForPrivatePaths = bRecurse;

            IList checkouts = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The first delegate runs the add on a worker thread. The second runs after it
            // finishes and reads any exception from the waiter.
            waiter.Execute(
                delegate
                {
                    PlasticGui.Plastic.API.Add(paths, options, out checkouts);
                },
                delegate
                {
                    // Hidden before the exception check so the progress is cleared on both success
                    // and failure.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(guiMessage, waiter.Exception);
                        // On failure no view is refreshed and endOperationDelegate is not invoked.
                        return;
                    }

                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                });
        }
    }
}
