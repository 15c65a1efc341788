/*
 * Turns optional encryption settings into an AesEncryptionService and enforces server rules around
 * it. When settings are present, a service is built from their password and type, but a set
 * FIPS-compliant flag is reported as an error. When settings are absent, a server that demands
 * encryption gets a SERVER_ENCRYPTION_NEEDED error; otherwise null is returned and traffic stays
 * unencrypted. The remaining members forward to FileBasedEncryptionSettings, which reads and
 * writes the per-server configuration file and the key files.
 */
namespace Codice.CM.Common.Encryption
{
    public static class AesEncryptionServiceProvider
    {
        public static AesEncryptionService GetEncryptionService(
            string server,
            bool bIsEncryptionNeeded,
            bool bIsFIPSCompliant,
            EncryptionSettings encryptionSettings)
        {
            AesEncryptionService cryptoService = BuildCryptoService(encryptionSettings);

            // Settings exist, so a service can be returned, unless the caller says the server is
            // FIPS-compliant.
            if (cryptoService != null)
            {
                if (bIsFIPSCompliant)
                {
                    throw new CmException(
                        "FIPS_COMPLIANT_SERVER_ENCRYPTION_NO_ALLOWED", server);
                }

                return cryptoService;
            }

            // The server name is the only exception argument.
            // MissingEncryptionConfigurationChecker.GetNeededEncryptionServer reads it back and
            // expects exactly one argument.
            if (bIsEncryptionNeeded)
                throw new CmException("SERVER_ENCRYPTION_NEEDED", server);

            // Reached only when cryptoService is null, so this returns null.
            return cryptoService;
        }

        public static void SetFileBasedEncryptionSettingsForServer(
            string server,
            EnumCompressionType encryptionType,
            string encryptedPassword,
            string configurationFile,
            PlasticPipe.BuildPlasticServer buildPlasticServer)
        {
            FileBasedEncryptionSettings.SetServerEncryption(
                server, encryptionType, encryptedPassword, configurationFile, buildPlasticServer);
        }

        /// <summary>
        /// Unset the file based encryption settings for a server in the configuration file.
        /// </summary>
        public static void UnsetServerEncryption(
            string server,
            string configurationFile,
            PlasticPipe.BuildPlasticServer buildPlasticServer)
        {
            FileBasedEncryptionSettings.UnsetServerEncryption(
                server, configurationFile, buildPlasticServer);
        }

        public static bool IsEncryptedServer(
            string server,
            string crypterServersFile,
            PlasticPipe.BuildPlasticServer buildPlasticServer)
        {
            return FileBasedEncryptionSettings.HasEncryptionSettingsForServer(
                server, crypterServersFile, buildPlasticServer);
        }

        public static string FindKeyFile(
            string server,
            string crypterServersFile,
            PlasticPipe.BuildPlasticServer buildPlasticServer)
        {
            return FileBasedEncryptionSettings.FindKeyFileForServer(
                server, crypterServersFile, buildPlasticServer);
        }

        /// <summary>
        /// Get the encryption settings from the file based methods for testing only.
        /// </summary>
        public static AesEncryptionService GetEncryptionServiceFromFileBasedSettings_ForTesting(
            string server,
            bool bIsEncrytionNeeded,
            string configurationFile,
            bool bIsFIPSCompliant,
            PlasticPipe.BuildPlasticServer buildPlasticServer)
        {
            // A server with no entry in the file gives null settings, which then go through the
            // same checks as GetEncryptionService.
            EncryptionSettings encryptionSettings =
                FileBasedEncryptionSettings.GetEncryptionSettings(
                    server, configurationFile, buildPlasticServer);

            return GetEncryptionService(
                server,
                bIsEncrytionNeeded,
                bIsFIPSCompliant,
                encryptionSettings);
        }

        /// <summary>
        /// Null settings mean no encryption is configured for the server.
        /// </summary>
        static AesEncryptionService BuildCryptoService(EncryptionSettings encryptionSettings)
        {
            if (encryptionSettings == null)
                return null;

            return new AesEncryptionService(
                encryptionSettings.Password,
                encryptionSettings.EncryptionType);
        }
    }
}
