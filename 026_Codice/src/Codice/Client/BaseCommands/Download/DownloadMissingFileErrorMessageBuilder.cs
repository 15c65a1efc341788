/*
 * Builds the localized error texts attached to download entries whose data cannot be fetched. Some
 * methods return a complete message. Others return only the raw format, so that the caller can
 * fill it once per file through GetError.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    internal static class DownloadMissingFileErrorMessageBuilder
    {
        internal static string GetNotFoundOnSourceError(string repName, string repServer, RevisionInfo revInfo, string path)
        {
            return GetError(
                repName, repServer, revInfo, path,
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DownloadMissingFileWithoutReplicationSource));
        }

        internal static string GetNoReplicationSourceError(RepositoryInfo repInfo, RevisionInfo revInfo, string path)
        {
            return GetError(
                repInfo.Name, repInfo.Server, revInfo, path,
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DownloadMissingFileWithoutReplicationSource));
        }

        internal static string GetReplicationSourceNotAvailableErrorMessageFormat()
        {
            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.DownloadMissingFileReplicationSourceNotAvailable);
        }

        internal static string GetReplicationSourceGuidsResolutionNotSupportedErrorMessageFormat()
        {
            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.DownloadMissingFileReplicationSourceGuidsResolutionMethodNotAvailable);
        }

        /// <summary>
        /// The format receives the path as {0}, the default revision id derived from the revision
        /// info as {1}, the repository name as {2} and the server as {3}.
        /// </summary>
        internal static string GetError(
            string repName, string server,
            RevisionInfo revInfo, string path, string errorFormat)
        {
            return string.Format(
                errorFormat,
                path,
                DownloadFileInfo.GetDefaultRevIdToDownload(revInfo),
                repName, server);
        }
    }
}
