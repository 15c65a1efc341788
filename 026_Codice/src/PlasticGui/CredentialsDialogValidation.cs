/*
 * Validates the credentials dialog before closing it. The user name is checked first and then the
 * password, and the first empty value shows its error and keeps the dialog open. The dialog is
 * closed only when both are non-empty; nothing is checked against a server here.
 */
using static Codice.Client.Common.Connection.AskCredentialsToUser;

using PlasticGui;

namespace PlasticGui
{
    public static class CredentialsDialogValidation
    {
        public static void AsyncValidation(
            DialogData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(data.User))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ProvideUserName));
                return;
            }

            if (string.IsNullOrEmpty(data.Password))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ProvidePassword));
                return;
            }

            dialog.CloseDialog();
        }
    }
}
