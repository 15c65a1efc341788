/*
 * Holds the encrypted password typed in the encryption dialog and whether the dialog ended with a
 * result.
 */
using Codice.Client.Common;
using Codice.Utils;

namespace PlasticGui
{
    public class EncryptionConfigurationDialogData
    {
        public bool Result;
        public string EncryptedPassword;

        public EncryptionConfigurationDialogData(string encryptedPassword)
        {
            Result = false;
            EncryptedPassword = encryptedPassword;
        }
    }
}
