/*
 * Resolves the AES encryption settings and service for a server. It looks first at a single
 * in-memory settings entry, then at the cryptedservers.conf file, and retries through an alias's
 * original URL. When a server needs encryption but has no configuration, a registered password
 * provider can supply an encrypted password, which is written to the file before one retry.
 * mSyncLock serialises provider use and file updates, while mInMemorySettingsLock guards only the
 * in-memory entry, so reading settings does not wait on the provider.
 */
using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using EncryptionSettings = Codice.CM.Common.Encryption.EncryptionSettings;
using Codice.Client.Common.Connection.ServerAlias;
using Codice.Utils;

using PlasticPipe;

namespace Codice.Client.Common.Encryption
{
    public static class ClientEncryptionServiceProvider
    {
        /// <summary>
        /// Implementations return the encrypted password for a server; a null or empty result makes
        /// the callers here return false.
        /// </summary>
        public interface IEncryptioPasswordProvider
        {
            string GetEncryptionEncryptedPassword(string server);
        }

        /// <summary>
        /// Replaces the provider under mSyncLock, so the change waits for any reset or
        /// configuration already in progress.
        /// </summary>
        public static void SetEncryptionPasswordProvider(IEncryptioPasswordProvider provider)
        {
            lock (mSyncLock)
            {
                mPasswordProvider = provider;
            }
        }

        /// <summary>
        /// Returns the service for serverUrl or its alias. Only a SERVER_ENCRYPTION_NEEDED
        /// CmException triggers HandleMissingEncryptionConfiguration and a single second attempt.
        /// If the provider declines, the original exception is rethrown, and a failure in the retry
        /// propagates.
        /// </summary>
        public static AesEncryptionService GetEncryptionService(
            string serverUrl,
            bool bIsEncryptionNeeded,
            BuildPlasticServer buildPlasticServer)
        {
            string configurationFile =
                ConfigFileLocation.GetConfigFilePath(CRYPTO_FILE);

            bool bIsFIPSCompliant = ClientConfig.IsFIPSCompliant();

            try
            {
                return GetEncryptionServiceForServerOrAlias(
                    serverUrl, bIsEncryptionNeeded,
                    configurationFile, bIsFIPSCompliant, buildPlasticServer);
            }
            catch (CmException ce)
            {
                // some code paths might use the GetEncryptionService just
                // to know whether if the server is encrypted or not
                if (ce.KeyMessage != "SERVER_ENCRYPTION_NEEDED")
                    throw;

                if (!HandleMissingEncryptionConfiguration(
                        serverUrl, configurationFile, buildPlasticServer))
                    throw;

                return GetEncryptionServiceForServerOrAlias(
                    serverUrl, bIsEncryptionNeeded,
                    configurationFile, bIsFIPSCompliant, buildPlasticServer);
            }
        }

        /// <summary>
        /// Replaces the stored settings for server with a fresh password from the provider. The key
        /// file is looked up before the lock and again inside it. If the two differ, another thread
        /// already did the reset, and true is returned without asking the provider. Returns false
        /// when cancelled, when no provider is set, or when the password is empty.
        /// </summary>
        public static bool ResetEncryptionConfiguration(
            string server, CancelToken cancelToken, BuildPlasticServer buildPlasticServer)
        {
            string configurationFile =
                ConfigFileLocation.GetConfigFilePath(CRYPTO_FILE);

            string previousKeyFile = AesEncryptionServiceProvider.FindKeyFile(
                    server, configurationFile, buildPlasticServer);

            string encryptedPassword;

            lock (mSyncLock)
            {
                if (cancelToken.IsCancelled())
                    return false;

                // a ProxySendMessageEncrypted might be waiting for the lock till the password is
                // acquired and enters, so we need first to check again if the task was already made

                if (previousKeyFile !=
                    AesEncryptionServiceProvider.FindKeyFile(
                        server, configurationFile, buildPlasticServer))
                    return true;

                // did not find the reset but we found a password provider, so let's reset
                if (mPasswordProvider == null)
                    return false;

                encryptedPassword = mPasswordProvider.GetEncryptionEncryptedPassword(server);

                if (string.IsNullOrEmpty(encryptedPassword))
                    return false;

                // The old entry is removed before the new Aes128 entry is written.
                AesEncryptionServiceProvider.UnsetServerEncryption(
                    server, configurationFile, buildPlasticServer);

                AesEncryptionServiceProvider.SetFileBasedEncryptionSettingsForServer(
                    server, EnumCompressionType.Aes128,
                    encryptedPassword, configurationFile, buildPlasticServer);

                return true;
            }
        }

        /// <summary>
        /// The in-memory entry takes precedence; the file is read only when there is no in-memory
        /// entry or its lookup returns null.
        /// </summary>
        public static EncryptionSettings GetEncryptionSettingsForServer(
            string serverUrl,
            BuildPlasticServer buildPlasticServer)
        {
            EncryptionSettings result = null;

            lock (mInMemorySettingsLock)
            {
                if (mInMemoryEncryptionSettings != null)
                    result = mInMemoryEncryptionSettings.GetEncryptionSettings(
                        serverUrl, buildPlasticServer);
            }

            if (result != null)
                return result;

            string configurationFile =
                ConfigFileLocation.GetConfigFilePath(CRYPTO_FILE);

            return FileBasedEncryptionSettings.GetEncryptionSettings(
                serverUrl, configurationFile, buildPlasticServer);
        }

        /// <summary>
        /// Only one in-memory entry exists, so setting it for another server replaces the previous
        /// one.
        /// </summary>
        internal static void SetInMemoryEncryptionSettingsForServer(
            string server,
            EnumCompressionType encryptionType,
            string encryptedPassword,
            BuildPlasticServer buildPlasticServer)
        {
            lock (mInMemorySettingsLock)
            {
                mInMemoryEncryptionSettings = new InMemoryEncryptionSettings(
                    server, encryptionType, encryptedPassword, buildPlasticServer);
            }
        }

        /// <summary>
        /// Checks the URL itself first and then, if an alias exists, the alias's original URL.
        /// </summary>
        internal static bool IsServerOrAliasEncrypted(
            string serverUrl, BuildPlasticServer buildPlasticServer)
        {
            string configurationFile =
                ConfigFileLocation.GetConfigFilePath(CRYPTO_FILE);

            if (IsServerEncrypted(serverUrl, configurationFile, buildPlasticServer))
                return true;

            ServerAlias alias = CmConnection.Get().GetAlias(serverUrl);

            if (alias == null)
                return false;

            return IsServerEncrypted(
                alias.Alias.OriginalUrl, configurationFile, buildPlasticServer);
        }

        static bool IsServerEncrypted(
            string serverUrl, string configurationFile, BuildPlasticServer buildPlasticServer)
        {
            lock (mInMemorySettingsLock)
            {
                if (mInMemoryEncryptionSettings != null)
                {
                    if (mInMemoryEncryptionSettings.HasEncryptionSettingsForServer(
                            serverUrl, buildPlasticServer))
                        return true;
                }
            }

            return AesEncryptionServiceProvider.IsEncryptedServer(
                serverUrl, configurationFile, buildPlasticServer);
        }

        /// <summary>
        /// The first lookup passes false for bIsEncryptionNeeded, so a missing configuration for
        /// the given URL cannot throw before the alias's original URL is tried. The caller's flag
        /// applies only to that original URL or, when there is no alias, to the throw below.
        /// </summary>
        static AesEncryptionService GetEncryptionServiceForServerOrAlias(
            string serverUrl,
            bool bIsEncryptionNeeded,
            string configurationFile,
            bool bIsFIPSCompliant,
            BuildPlasticServer buildPlasticServer)
        {
            AesEncryptionService result =
                GetEncryptionServiceForServer(
                    serverUrl, false,
                    configurationFile, bIsFIPSCompliant, buildPlasticServer);

            if (result != null)
                return result;

            ServerAlias alias = CmConnection.Get().GetAlias(serverUrl);

            if (alias != null)
            {
                // the alias might be encrypted, let's try this time the real url

                return GetEncryptionServiceForServer(
                    alias.Alias.OriginalUrl, bIsEncryptionNeeded,
                    configurationFile, bIsFIPSCompliant, buildPlasticServer);
            }

            // With no alias and no settings, result is null here, so callers that only probe get
            // null instead of an exception.
            if (!bIsEncryptionNeeded)
                return result;

            throw new CmException("SERVER_ENCRYPTION_NEEDED", serverUrl);
        }

        static AesEncryptionService GetEncryptionServiceForServer(
            string serverUrl,
            bool bIsEncryptionNeeded,
            string configurationFile,
            bool bIsFIPSCompliant,
            BuildPlasticServer buildPlasticServer)
        {
            EncryptionSettings encryptionSettings =
                GetEncryptionSettingsForServer(serverUrl, buildPlasticServer);

            return AesEncryptionServiceProvider.GetEncryptionService(
                serverUrl, bIsEncryptionNeeded, bIsFIPSCompliant, encryptionSettings);
        }

        /// <summary>
        /// Writes Aes128 settings built from the provider's password into the configuration file;
        /// unlike a reset, it removes nothing first. Returns false when no provider is set or it
        /// returns no password.
        /// </summary>
        static bool HandleMissingEncryptionConfiguration(
            string server,
            string configurationFile,
            BuildPlasticServer buildPlasticServer)
        {
            lock (mSyncLock)
            {
                // a ProxySendMessageEncrypted might be waiting for the lock till the password is
                // acquired and enters, so we need first to check again if the task was already made
                // Also we might not had a reset, but a provider was established in the meantime

                if (mPasswordProvider == null)
                    return false;

                string encryptedPassword =
                    mPasswordProvider.GetEncryptionEncryptedPassword(server);

                if (string.IsNullOrEmpty(encryptedPassword))
                    return false;

                AesEncryptionServiceProvider.SetFileBasedEncryptionSettingsForServer(
                    server, EnumCompressionType.Aes128,
                    encryptedPassword, configurationFile, buildPlasticServer);

                return true;
            }
        }

        const string CRYPTO_FILE = "cryptedservers.conf";

        static IEncryptioPasswordProvider mPasswordProvider;
        static InMemoryEncryptionSettings mInMemoryEncryptionSettings;

        static object mSyncLock = new object();
        static object mInMemorySettingsLock = new object();
    }
}
