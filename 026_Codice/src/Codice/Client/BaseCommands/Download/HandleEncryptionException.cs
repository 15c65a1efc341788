/*
 * Recognizes decryption failures and tries to recover from them by resetting the server's
 * encryption configuration and installing a fresh decryptor on the packet downloader.
 */
using PlasticPipe;

using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Download
{
    internal static class HandleEncryptionException
    {
        internal static bool IsEncryptionException(System.Exception ex)
        {
            // During the refactor, this message could disappear
            // In that case a key message comparison is included
            if (ex.Message == "Data cannot be decrypted, please ensure your encryption key password is correct.")
                return true;

            // Otherwise only a CmException whose key is CANNOT_DECRYPT_DATA counts.
            if (!(ex is CmException))
                return false;

            return  ((CmException)ex).KeyMessage == "CANNOT_DECRYPT_DATA";
        }

        /// <summary>
        /// Returns true only when the reset succeeds, a decryptor is obtained and the packet
        /// downloader exists to receive it; a null downloader still leaves the configuration reset
        /// but returns false.
        /// </summary>
        internal static bool TryHandle(RepositoryInfo repInfo, CancelToken cancelToken,
            StandardDataPacketDownloader packetDownloader)
        {
            BuildPlasticServer buildPlasticServer = CmConnection.Get().GetBuildPlasticServer();

            bool resetSuccessfully = ClientEncryptionServiceProvider.ResetEncryptionConfiguration(
                repInfo.Server, cancelToken, buildPlasticServer);

            if (!resetSuccessfully)
                return false;

            // Encryption is requested unconditionally here, unlike the region check used when
            // queues are built.
            IDataDecryptor decryptor = ClientEncryptionServiceProvider.GetEncryptionService(
                repInfo.Server, true, buildPlasticServer);

            if (decryptor == null)
                return false;

            if (packetDownloader != null)
            {
                packetDownloader.SetDecryptor(decryptor);
                return true;
            }

            return false;
        }
    }
}
