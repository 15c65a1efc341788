using System;
using System.IO;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells text files from binary ones using filetypes.conf rules, then well-known extensions,
    /// then a look at the file content.
    /// </summary>
    public class FileTypeChecker : IFileTypeChecker
    {
        /// <summary>
        /// Without workspace info only the install-folder configuration is loaded.
        /// </summary>
        public FileTypeChecker(bool bAllowDownloadGlobalConfigFromServer)
            : this(
                  Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                  null,
                  bAllowDownloadGlobalConfigFromServer)
        {
        }

        public FileTypeChecker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            mPathValueMatcher = new PathValueMatcher(
                new PathValueColonLineParser());

            string wkConfigFilePath = null;
            string globalConfigFilePath = null;

            if (wkInfo != null)
            {
                wkConfigFilePath = WorkspaceFilter.GetWorkspaceConfigurationFile(
                    wkInfo.ClientPath, FILE_TYPES_NAME);

                if (globalConfig != null)
                {
                    globalConfigFilePath = globalConfig.GetGlobalConfigFileNameForWorkspace(
                        wkInfo.ClientPath,
                        "workspacetree",
                        FILE_TYPES_NAME,
                        bAllowDownloadGlobalConfigFromServer);
                }
            }

            Initialize(mPathValueMatcher, wkConfigFilePath, globalConfigFilePath);
        }

        public FileTypeChecker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            string wkConfigFilePath,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            mPathValueMatcher = new PathValueMatcher(
                new PathValueColonLineParser());

            string globalConfigFilePath =
                globalConfig.GetGlobalConfigFileNameForRepository(
                    repSpec,
                    "workspacetree",
                    FILE_TYPES_NAME,
                    bAllowDownloadGlobalConfigFromServer);

            Initialize(mPathValueMatcher, wkConfigFilePath, globalConfigFilePath);
        }

        /// <summary>
        /// Check if a given file is binary. The method first tries to match the
        /// filetypes.conf file rules. If no matches are found it will look for the
        /// extension in the WellKnownFileTypes class. Last, if that is not conclusive
        /// it will go deep and try to guess if the file is text or binary using
        /// some heuristics. Use the GetMatchedType function if you want to check
        /// only with files.conf and .well known file types.
        /// </summary>
        public bool IsBinary(string fullPath)
        {
            return IsBinary(fullPath, true);
        }

        public bool IsBinary(string fullPath, bool bUseFileTypePredictor)
        {
            int startMilliseconds = Environment.TickCount;

            try
            {
                string name = Path.GetFileName(fullPath);
                string ext = Path.GetExtension(name);
                return IsBinary(fullPath, name, ext, bUseFileTypePredictor, fullPath);
            }
            finally
            {
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerIsBinaryPath,
                    startMilliseconds);
            }
        }

        /// <summary>
        /// Check if a given file is binary. The method first tries to match the
        /// filetypes.conf file rules. If no matches are found it will look for the
        /// extension in the WellKnownFileTypes class. Last, if that is not conclusive
        /// it will go deep and try to guess if the file is text or binary using
        /// some heuristics. Use the GetMatchedType function if you want to check
        /// only with files.conf and .well known file types.
        /// </summary>
        public bool IsBinary(
            string fullPath, string fileName, string ext, bool bUseFileTypePredictor)
        {
            return IsBinary(fullPath, fileName, ext, bUseFileTypePredictor, fullPath);
        }

        /// <summary>
        /// Check if a given file is binary. The method first tries to match the
        /// filetypes.conf file rules. If no matches are found it will look for the
        /// extension in the WellKnownFileTypes class. Last, if that is not conclusive
        /// it will go deep and try to guess if the file is text or binary using
        /// some heuristics. Use the GetMatchedType function if you want to check
        /// only with files.conf and .well known file types.
        /// </summary>
        public bool IsBinary(
            string fullPath, string fileName, string ext, string contentPath)
        {
            return IsBinary(fullPath, fileName, ext, true, contentPath);
        }

        public bool IsBinary(
            string fullPath, string fileName, string ext, bool bUseFileTypePredictor, string contentPath)
        {
            FileType type = GetMatchedType(fullPath, fileName, ext);

            if (type != FileType.Unknown)
                return type == FileType.Binary;

            // A file of unknown type is treated as binary when content checking is turned off or
            // there is no content to read.
            if (!bUseFileTypePredictor || string.IsNullOrEmpty(contentPath))
                return true;

            return FileTypePredictor.IsBinary(contentPath);
        }

        /// <summary>
        /// Check if a given file is binary. File type can be binary, text or unknown
        /// </summary>
        public FileType GetMatchedType(string fullPath, string fileName, string ext)
        {
            string matchedValue = mPathValueMatcher.MatchedValue(
                fullPath, fileName, ext);

            // A match in filetypes.conf takes precedence over the well-known extension table.
            if (matchedValue != PathValueMatcher.NOT_MATCHED_VALUE)
                return FileTypeParser.Parse(matchedValue);

            return WellKnownFileTypes.GetFileType(fileName, ext);
        }

        /// <summary>
        /// Files are loaded in the order workspace, install folder, global, and this order sets
        /// which patterns the matcher sees first.
        /// </summary>
        static void Initialize(
            PathValueMatcher pathValueMatcher,
            string wkConfigFilePath,
            string globalConfigFilePath)
        {
            if (!string.IsNullOrEmpty(wkConfigFilePath))
                LoadConfigurationFile(pathValueMatcher, wkConfigFilePath);

            LoadUserConfiguration(pathValueMatcher);

            if (string.IsNullOrEmpty(globalConfigFilePath))
                return;

            LoadConfigurationFile(pathValueMatcher, globalConfigFilePath);
        }

        static void LoadUserConfiguration(PathValueMatcher pathValueMatcher)
        {
            string userFileTypesConfFile = WorkspaceFilter.GetInstallConfigurationFile(
                FILE_TYPES_NAME);

            // The install-folder file is created with a localized header so users have a file to
            // edit.
            CreateFileIfNotExist(userFileTypesConfFile);

            LoadConfigurationFile(pathValueMatcher, userFileTypesConfFile);
        }

        static void LoadConfigurationFile(
            PathValueMatcher pathValueMatcher, string configFilePath)
        {
            if (!File.Exists(configFilePath))
                return;

            pathValueMatcher.LoadPatternsFile(configFilePath);
        }

        static void CreateFileIfNotExist(string file)
        {
            if (File.Exists(file))
                return;

            StreamWriter writer = null;

            try
            {
                string headerText = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FileTypesFileHeader);

                writer = File.CreateText(file);
                writer.WriteLine(headerText);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        public const string FILE_TYPES_NAME = "filetypes.conf";

        readonly PathValueMatcher mPathValueMatcher;
    }
}
