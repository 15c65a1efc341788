/*
 * Validates a repository rename before the dialog closes. The new name must differ from the
 * current one and pass the name syntax check, and both checks report their errors at once. After
 * them, a modal waiter checks whether the name is already taken on the repository's server. Any
 * error keeps the dialog open; success closes it.
 */
using Codice.Client.Common.Threading;

namespace PlasticGui.SwitcherWindow.Repositories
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
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProvideDifferentRepositoryName));
                return;
            }

            string errorMessage;
            if (!InputValidator.IsValidRepositoryName(data.NewName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    // The check uses the renamed repository's own server; unlike creation, no
                    // connection check or server validation runs first.
                    InputValidator.CheckRepositoryExists(
                        data.RepInfo.Server, data.NewName, out errorMessage);
                },
                delegate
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
