/*
 * Changes each given path to one revision type, path by path inside a ThreadWaiter, then refreshes
 * the items view with the same paths selected. A throw stops the loop at that path, leaving
 * earlier paths changed, and shows the error instead of refreshing. An empty list only shows and
 * hides the progress and then refreshes.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class ChangeRevisionTypeOperation
    {
        public static void Run(
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            EnumRevisionType type,
            List<string> paths)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangingRevisionType));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        foreach (string path in paths)
                        {
                            Plastic.API.ChangeRevisionType(path, type);
                        }
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        progressControls.HideProgress();

                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        itemsView.RefreshAndSelect(paths);
                    });
        }
    }
}
