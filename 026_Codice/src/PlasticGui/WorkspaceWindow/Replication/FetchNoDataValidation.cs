/*
 * Validates the fetch-no-data option before a dialog closes. With the option off, the dialog
 * closes at once. Otherwise the admin-permission check runs on a modal waiter's worker thread
 * while progress is shown. The dialog closes only if permissions are held or granted; otherwise an
 * error is shown and it stays open.
 */
#region

using Codice.Client.Common;
using Codice.Client.Common.Threading;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class FetchNoDataValidation
    {
        public static void AsyncValidate(
            string server,
            bool mFetchNoData,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (!mFetchNoData)
            {
                dialog.CloseDialog();
                return;
            }

            // Written by the worker delegate and read by the after-operation delegate, which the
            // waiter runs once the worker finishes.
            bool hasPermissions = false;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckingFetchNoDataNoPermissions));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    hasPermissions = FetchNoDataPermissions.EnsureFetchNoDataPermissions(
                        UserInfo.Get().GetCurrentSEID(), server);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // An exception from the check is shown as its message and leaves the dialog
                    // open.
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    if (hasPermissions)
                    {
                        dialog.CloseDialog();
                        return;
                    }

                    progressControls.ShowError(PlasticLocalization.GetString(
                        PlasticLocalization.Name.FetchNoDataNoPermissions));
                });
        }
    }
}
