/*
 * Turns an item into a short type word ("dir", "txt", "bin", "symlink" or "unknown"). Controlled
 * items take it from their revision type; private items take it from the file system. Only private
 * files need the content check, done by a file type checker built once from the global and
 * workspace configuration.
 */
using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class ItemTypeResolver
    {
        internal ItemTypeResolver(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            mFileTypeChecker = new FileTypeChecker(
                globalConfig, wkInfo, bAllowDownloadGlobalConfigFromServer);
        }

        internal string GetTypeFromRevisionType(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.enDirectory:
                    return DIR;

                case EnumRevisionType.enTextFile:
                    return TXT;

                case EnumRevisionType.enBinaryFile:
                    return BIN;

                case EnumRevisionType.enSymLink:
                    return SYMLINK;

                default:
                    return UNKNOWN;
            }
        }

        /// <summary>
        /// Directories are checked first. A path that is neither a directory nor a file gives
        /// "unknown" without reading any content.
        /// </summary>
        internal string GetTypeFromPrivateItem(string path)
        {
            if (BaseServices.DirectoryExists(path))
                return DIR;

            if (!BaseServices.FileExists(path))
                return UNKNOWN;

            return mFileTypeChecker.IsBinary(path) ? BIN : TXT;
        }

        const string DIR = "dir";
        const string TXT = "txt";
        const string BIN = "bin";
        const string SYMLINK = "symlink";
        const string UNKNOWN = "unknown";

        readonly FileTypeChecker mFileTypeChecker;
    }
}
