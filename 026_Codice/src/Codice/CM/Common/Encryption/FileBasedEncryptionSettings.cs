/*
 * Manages per-server encryption settings kept on disk: a servers file listing key file names, with
 * each key file stored in the same directory. Setting and unsetting run under one static lock, so
 * the lookup, the key-file write and the list update happen as one step relative to other threads
 * using this class. Reading resolves the server's key file into EncryptionSettings and wraps
 * unexpected errors as SERVER_ENCRYPTION_WRONG_KEY. InMemoryEncryptionSettings offers the same
 * lookup for a single server held in memory.
 */
using System;
using System.IO;

using Codice.LogWrapper;
using Codice.Utils;

using PlasticPipe;

namespace Codice.CM.Common.Encryption
{
    static class FileBasedEncryptionSettings
    {
        internal static void SetServerEncryption(
            string server,
            EnumCompressionType encryptionType,
            string encryptedPassword,
            string cryptedServersConf,
            BuildPlasticServer buildPlasticServer)
        {
            // An empty server or password is rejected before any file is touched.
            if (string.IsNullOrEmpty(server))
                throw new ArgumentException("The server cannot be empty", "server");

            if (string.IsNullOrEmpty(encryptedPassword))
                throw new ArgumentException("The password cannot be empty", "password");

            lock (mWriteSyncLock)
            {
                string keyFile = CryptedServersFile.FindKeyFileForServer(
                    server, cryptedServersConf, buildPlasticServer);

                // A server that already has an entry, whether by name or by equivalent parsed
                // form, can't be defined again until it is unset.
                if (keyFile != null)
                    throw new CmException(
                        "SERVER_ENCRYPTION_ALREADY_DEFINED", server);

                // The key file is written next to the servers file, and only its file name is
                // recorded in the entry.
                keyFile = KeyFile.Save(
                    encryptionType,
                    encryptedPassword,
                    Path.GetDirectoryName(cryptedServersConf));

                CryptedServersFile.AddEntryForServer(
                    server, keyFile, cryptedServersConf);
            }
        }

        internal static void UnsetServerEncryption(
            string server,
            string cryptedServersConf,
            BuildPlasticServer buildPlasticServer)
        {
            lock (mWriteSyncLock)
            {
                string keyFile = null;
                bool isKeyInUse = false;

                CryptedServersFile.RemoveEntryForServer(
                    server, cryptedServersConf, buildPlasticServer,
                    out keyFile, out isKeyInUse);

                // No entry means there is nothing to delete, and a key file still listed for
                // another server is kept.
                if (keyFile == null || isKeyInUse)
                    return;

                KeyFile.Delete(
                    keyFile, Path.GetDirectoryName(cryptedServersConf));
            }
        }

        internal static EncryptionSettings GetEncryptionSettings(
            string server,
            string cryptedServersConf,
            BuildPlasticServer buildPlasticServer)
        {
            // Starts empty rather than null, so the error log below has a value when the lookup
            // itself fails.
            string keyFile = string.Empty;

            try
            {
                keyFile = CryptedServersFile.FindKeyFileForServer(
                    server, cryptedServersConf, buildPlasticServer);

                if (keyFile == null)
                    return null;

                string configDirectory = Path.GetDirectoryName(cryptedServersConf);

                return KeyFile.GetEncryptionSettings(
                    keyFile, configDirectory, server);
            }
            catch (CmException)
            {
                // CmException errors, including those KeyFile raises for a bad key file, pass
                // through unchanged.
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as an I/O error, is logged and reported with the server
                // and key file as arguments.
                mLog.ErrorFormat(
                    "An error occurred reading the key file {0}. Error:{1}",
                    keyFile, ex.Message);

                throw new CmException(ex,
                    "SERVER_ENCRYPTION_WRONG_KEY",
                    server, keyFile);
            }
        }

        internal static bool HasEncryptionSettingsForServer(
            string server,
            string crypterServersFile,
            BuildPlasticServer buildPlasticServer)
        {
            return CryptedServersFile.FindKeyFileForServer(
                server, crypterServersFile, buildPlasticServer) != null;
        }

        internal static string FindKeyFileForServer(
            string server,
            string crypterServersFile,
            BuildPlasticServer buildPlasticServer)
        {
            return CryptedServersFile.FindKeyFileForServer(
                server, crypterServersFile, buildPlasticServer);
        }

        static object mWriteSyncLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("FileBasedEncryption");
    }

    class InMemoryEncryptionSettings
    {
        internal InMemoryEncryptionSettings(
            string server,
            EnumCompressionType encryptionType,
            string encryptedPassword,
            BuildPlasticServer buildPlasticServer)
        {
            mPlasticServer = buildPlasticServer.FromString(server);
            mEncryptionType = encryptionType;
            mEncryptedPassword = encryptedPassword;
        }

        internal EncryptionSettings GetEncryptionSettings(
            string server,
            BuildPlasticServer buildPlasticServer)
        {
            // Without a parsed server or an encrypted password there are no settings to offer.
            if (mPlasticServer == null || mEncryptedPassword == null)
                return null;

            if (!IsMatchingServer(server, buildPlasticServer))
                return null;

            // The password is decrypted on every call; the object keeps only the encrypted form.
            return new EncryptionSettings {
                EncryptionType = mEncryptionType,
                Password = CryptoServices.GetDecryptedPassword(mEncryptedPassword) };
        }

        internal bool HasEncryptionSettingsForServer(
            string server,
            BuildPlasticServer buildPlasticServer)
        {
            // Checks only the server match; the null password check applies only in
            // GetEncryptionSettings.
            return IsMatchingServer(server, buildPlasticServer);
        }

        bool IsMatchingServer(
            string server,
            BuildPlasticServer buildPlasticServer)
        {
            // Equality is decided by PlasticServer.EqualsTo on the parsed forms, not by comparing
            // strings.
            return buildPlasticServer.FromString(server).EqualsTo(mPlasticServer);
        }

        readonly PlasticServer mPlasticServer;
        readonly EnumCompressionType mEncryptionType;
        readonly string mEncryptedPassword;
    }
}
