/*
 * Restores a missing encryption configuration on a server for one encrypted server. It first looks
 * for stored encryption settings through the client encryption service. The interactive path can
 * also ask the user for a password at the console. The settings found are then sent through the
 * server's info handler. The silent entry point never prompts and never notifies, while the
 * interactive one reports each outcome through the notifier. Errors from the server call are
 * logged and become a false result.
 */
using System;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using EncryptionSettings = Codice.CM.Common.Encryption.EncryptionSettings;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    internal static class MissingEncryptionConfigurationHandler
    {
        /// <summary>
        /// Returns false without prompting or notifying in three cases: encryptedServer is null or
        /// empty, no stored settings exist for it, or applying them throws.
        /// </summary>
        internal static bool SetServerEncryptionInSilentMode(string server, string encryptedServer)
        {
            if (string.IsNullOrEmpty(encryptedServer))
                return false;

            EncryptionSettings encryptionSettings;
            if (!TryGetEncryptionSettingsForServer(encryptedServer, out encryptionSettings))
                return false;

            return SetServerEncryptionFromSettings(server, encryptedServer, encryptionSettings);
        }

        /// <summary>
        /// Returns true only when settings were found or typed and then applied. The notifier
        /// receives the password prompt and the final success or failure message.
        /// </summary>
        internal static bool SetServerEncryption(string server, string encryptedServer, ICmdNotifier notifier)
        {
            if (string.IsNullOrEmpty(encryptedServer))
                return false;

            EncryptionSettings encryptionSettings;
            // Because of the short-circuit, the password prompt runs only when the stored-settings
            // lookup comes back null.
            if (!TryGetEncryptionSettingsForServer(encryptedServer, out encryptionSettings)
                && !TryGetEncryptionSettingsByAskingUserForPassword(server, encryptedServer, notifier,
                    out encryptionSettings))
                return false;

            // The user sees only a localized failure message here. The exception details go to the
            // log in SetServerEncryptionFromSettings.
            if (!SetServerEncryptionFromSettings(server, encryptedServer, encryptionSettings))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.
                    GetString(BaseCommandsLocalization.Name.MissingEncryptionPasswordFailedToSet,
                    encryptedServer));
                return false;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.MissingEncryptionPasswordSuccessfullySet,
                encryptedServer));

            return true;
        }

        static bool TryGetEncryptionSettingsForServer(
            string encryptedServer,
            out EncryptionSettings encryptionSettings)
        {
            // The lookup is keyed by the encrypted server name plus the connection's build server.
            // A null result means no settings are stored, which the caller treats as "try
            // something else".
            encryptionSettings = ClientEncryptionServiceProvider.GetEncryptionSettingsForServer(
                encryptedServer, CmConnection.Get().GetBuildPlasticServer());

            return encryptionSettings != null;
        }

        /// <summary>
        /// A null, empty or whitespace-only console entry counts as a refusal: the user is told the
        /// password was not processed and the out value is null.
        /// </summary>
        static bool TryGetEncryptionSettingsByAskingUserForPassword(
            string server,
            string encryptedServer,
            ICmdNotifier notifier,
            out EncryptionSettings encryptionSettings)
        {
            notifier.NotifyMessage(BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.MissingEncryptionPassword,
                    encryptedServer, server));

            string password = ConsoleUtils.ReadPassword();
            if (IsNullOrWhiteSpace(password))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.
                    GetString(BaseCommandsLocalization.Name.MissingEncryptionPasswordNotProcessed,
                        encryptedServer));

                encryptionSettings = null;
                return false;
            }

            // The typed text is stored only after passing through GetEncryptedPassword. Settings
            // built from a prompt always use Aes128.
            password = CryptoServices.GetEncryptedPassword(password);

            encryptionSettings = new EncryptionSettings();
            encryptionSettings.EncryptionType = EnumCompressionType.Aes128;
            encryptionSettings.Password = password;

            return true;
        }

        /// <summary>
        /// The call goes to server's info handler, while encryptedServer names the server whose
        /// encryption is being configured. Any exception is logged with both names and turned into
        /// false, so no exception reaches the callers.
        /// </summary>
        static bool SetServerEncryptionFromSettings(
            string server,
            string encryptedServer,
            EncryptionSettings encryptionSettings)
        {
            try
            {
                CmConnection.Get().GetInfoHandler(server).SetServerEncryption(
                    encryptedServer,
                    encryptionSettings.EncryptionType,
                    encryptionSettings.Password);
                return true;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Failed to set encryption settings on server {0} for encrypted server {1}. {2}",
                    server, encryptedServer, ex);
                return false;
            }
        }

        /// <summary>
        /// Hand-written whitespace test: "" and "  \t" give true, while " a " gives false at its
        /// first non-whitespace char.
        /// </summary>
        static bool IsNullOrWhiteSpace(string value)
        {
            if (String.IsNullOrEmpty(value))
                return true;

            foreach (char c in value)
            {
                if (!Char.IsWhiteSpace(c))
                    return false;
            }
            return true;
        }

        static readonly ILog mLog = LogManager.GetLogger("MissingEncryptionConfigurationHandler");
    }
}
