/*
 * Validates a repository rename before its dialog closes, in three steps that stop at the first
 * failure. The new name must differ from the current one, compared as an exact, case-sensitive
 * string. It must then pass InputValidator's name rules and must not be reported by the server
 * check, which runs in a modal waiter. Errors go to the progress controls' error area. The dialog
 * is closed only when the server check neither threw nor set errorMessage.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class RepositoryRenameValidation
    {
        public static void AsyncValidation(
            RepositoryRenameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (data.NewName == data.RepInfo.Name)
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ProvideDifferentRepositoryName));
                return;
            }

            string errorMessage;
            if (!InputValidator.IsValidRepositoryName(data.NewName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // errorMessage is reused as the out argument, so CheckRepositoryExists
                    // overwrites whatever the earlier name check left in it.
                    InputValidator.CheckRepositoryExists(data.RepInfo.Server, data.NewName, out errorMessage);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    dialog.CloseDialog();
                });
        }
    }
}
