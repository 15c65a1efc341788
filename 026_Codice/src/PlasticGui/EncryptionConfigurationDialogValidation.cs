/*
 * Validates the encryption dialog: a missing password shows a localized error and keeps the dialog
 * open, and any other value closes it.
 */
using Codice.Utils;

namespace PlasticGui
{
    public static class EncryptionConfigurationDialogValidation
    {
        public static void AsyncValidation(
            EncryptionConfigurationDialogData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {

            if (IsEmptyPassword(data.EncryptedPassword))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ProvidePassword));
                return;
            }

            dialog.CloseDialog();
        }

        static bool IsEmptyPassword(string password)
        {
            if(string.IsNullOrEmpty(password))
                return true;

            // An encrypted empty string also counts as missing, so a blank entry that has been
            // encrypted is rejected.
            return password == CryptoServices.GetEncryptedPassword(string.Empty);
        }
    }
}
