/*
 * Stores and reads key files, each a single line holding an encryption type name and an encrypted
 * password separated by a space. Save picks an unused GUID-based name under the given directory
 * and returns only the file name, which the servers file then records. Reading accepts that name
 * either as a path that exists as given or as one relative to the configuration directory. It
 * checks every part of the line and turns each failure into a logged SERVER_ENCRYPTION_WRONG_KEY
 * error.
 */
using System;
using System.IO;

using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.CM.Common.Encryption
{
    static class KeyFile
    {
        static readonly ILog mLog = LogManager.GetLogger("KeyFile");

        internal static string Save(
            EnumCompressionType encryptionType,
            string encryptedPassword,
            string basePath)
        {
            string encryptionName = EncryptionType.ToString(encryptionType);

            string keyFilePath = GenerateKeyFilePath(basePath);

            // Generates a new GUID name for as long as a file with the current name exists, so an
            // existing key file's name is not reused.
            while(File.Exists(keyFilePath))
            {
                keyFilePath = GenerateKeyFilePath(basePath);
            }

            using (StreamWriter writer = new StreamWriter(keyFilePath))
            {
                writer.WriteLine(
                    encryptionName + KEY_FILE_SEPARATOR + encryptedPassword);
            }

            // Only the file name is returned; readers find the file again through the
            // configuration directory.
            return Path.GetFileName(keyFilePath);
        }

        internal static EncryptionSettings GetEncryptionSettings(
            string keyFile,
            string configDirectory,
            string server)
        {
            string keyFilePath = keyFile;

            // The name is tried as given first, so an absolute path or one relative to the working
            // directory also works, before falling back to configDirectory.
            if (!File.Exists(keyFilePath))
            {
                keyFilePath = Path.Combine(configDirectory, keyFile);

                if (!File.Exists(keyFilePath))
                {
                    mLog.ErrorFormat("The key file {0} has not been found.", keyFile);

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }
            }

            StreamReader reader = new StreamReader(
                new FileStream(
                    keyFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite));

            using (reader)
            {
                // Only the first line is read; anything after it is ignored.
                string line = reader.ReadLine();

                if (line == null)
                {
                    mLog.ErrorFormat("The key file {0} is empty.", keyFile);

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }

                line = line.Trim();
                if (line == string.Empty)
                {
                    mLog.ErrorFormat("The key file {0} is empty.", keyFile);

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }

                // The type name ends at the first space, and the rest of the line, which may
                // contain spaces, is the encrypted password.
                int posSeparator = line.IndexOf(KEY_FILE_SEPARATOR);
                if (posSeparator <= 0)
                {
                    mLog.ErrorFormat("The key file {0} has a wrong format.", keyFile);

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }

                EnumCompressionType encryptionType = 
                    EncryptionType.FromString(
                        line.Substring(0, posSeparator));

                if (encryptionType == EnumCompressionType.None)
                {
                    mLog.ErrorFormat(
                        "The key file {0} has a wrong encrytion type {1}.",
                        keyFile, line.Substring(0, posSeparator));

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }

                // A null or empty decrypted password is treated as a malformed key file.
                string password = CryptoServices.GetDecryptedPassword(
                    line.Substring(posSeparator + 1));

                if (string.IsNullOrEmpty(password))
                {
                    mLog.ErrorFormat(
                        "The key file {0} has a wrong password format.", 
                        keyFile);

                    throw new CmException(
                        "SERVER_ENCRYPTION_WRONG_KEY",
                        server, keyFile);
                }

                return new EncryptionSettings { EncryptionType = encryptionType, Password = password };
            }
        }

        internal static void Delete(string keyFile, string configDirectory)
        {
            // Path.Combine returns keyFile unchanged when it is rooted, so an absolute name is
            // deleted where it is.
            string filePath = Path.Combine(configDirectory, keyFile);

            File.Delete(filePath);
        }

        static string GenerateKeyFilePath(string basePath)
        {
            return Path.Combine(
                basePath, string.Format("{0}.key", Guid.NewGuid().ToString()));
        }

        const char KEY_FILE_SEPARATOR = ' ';
    }
}
