/*
 * Finds the local path of a configuration file for a repository or workspace. Before looking, it
 * can pull the server's global configuration into a local workspace through
 * ServerConfigDownloader. A workspace path is first resolved to a repository spec through the
 * workspace tree. The repository lookup then tries four candidate paths, from most to least
 * specific, and returns the first file that exists, or null. A lazily created shared instance is
 * reached through Instance. A volatile enabled flag, set by the testing methods, makes each public
 * operation return false or null, or do nothing, while it is off.
 */
using System;
using System.IO;
using Codice.LogWrapper;
using Codice.Client.BaseCommands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Config
{
    public class GlobalConfig : IGlobalConfig
    {
        /// <summary>
        /// The getter takes no lock, so two threads arriving first can each build an instance.
        /// Assigning null makes the next get create a fresh one.
        /// </summary>
        public static IGlobalConfig Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new GlobalConfig();
                return mInstance;
            }

            set
            {
                mInstance = value;
            }
        }

        /// <summary>
        /// The constructor is private, so outside code obtains instances only through Instance.
        /// </summary>
        GlobalConfig()
        {
        }

        void IGlobalConfig.EnableForTesting()
        {
            mbIsEnabled = true;
        }

        void IGlobalConfig.DisableForTesting()
        {
            mbIsEnabled = false;
        }


        /// <summary>
        /// The downloader may answer false without contacting the server while a back-off from an
        /// earlier failure or missing repository is active.
        /// </summary>
        bool IGlobalConfig.IsGlobalConfigAvailable(string server)
        {
            if (!mbIsEnabled)
            {
                mLog.Debug("IsGlobalConfigAvailable: global config is disabled");
                return false;
            }

            return mServerConfigDownloader.IsGlobalConfigAvailable(server);
        }

        void IGlobalConfig.DownloadGlobalConfigIfNeeded(string server)
        {
            if (!mbIsEnabled)
            {
                mLog.Debug("DownloadGlobalConfigIfNeeded: global config is disabled");
                return;
            }

            // The local folder comes from the same server-name derivation that
            // GetServerConfigFileName uses, so downloaded files land where lookups read them.
            mServerConfigDownloader.DownloadPlasticGlobalConfigIfNeeded(
                server,
                GlobalConfigPath.GetServerConfigWorkspacePath(
                    GlobalConfigPath.GetServerFolder(server)));
        }

        string IGlobalConfig.GetGlobalConfigFileNameForRepository(
            RepositorySpec repSpec,
            string folderName,
            string configFile,
            bool bAllowDownloadFromServer)
        {
            if (!mbIsEnabled)
            {
                mLog.Debug("GetGlobalConfigFileNameForRepository: global config is disabled");
                return null;
            }

            // repSpec is dereferenced here, so a null spec throws rather than returning null.
            mLog.DebugFormat(
                "Getting the server config for repository spec '{0}', folder '{1}', config file '{2}'",
                repSpec.ToString(), folderName, configFile);

            string result = GetServerConfigFileName(
                repSpec, folderName, configFile, bAllowDownloadFromServer);

            mLog.DebugFormat(
                "Server config for repository spec '{0}', folder '{1}', config file '{2}': {3}",
                repSpec.ToString(), folderName, configFile,
                string.IsNullOrEmpty(result) ? "none" : result);

            return result;
        }

        string IGlobalConfig.GetGlobalConfigFileNameForWorkspace(
            string wkPath,
            string folderName,
            string configFile,
            bool bAllowDownloadFromServer)
        {
            if (!mbIsEnabled)
            {
                mLog.Debug("GetGlobalConfigFileNameForWorkspace: global config is disabled");
                return null;
            }

            mLog.DebugFormat(
                "Getting the repository spec for workspacepath '{0}'",
                wkPath);

            // GetRepositorySpec turns exceptions into null, so an unresolvable path ends in the
            // null return below.
            RepositorySpec repSpec = GetRepositorySpec(wkPath);

            if (repSpec == null)
            {
                mLog.DebugFormat(
                    "Unable to retrieve server config for workspacepath '{0}', folder '{1}', config file '{2}'",
                    wkPath, folderName, configFile);
                return null;
            }

            return ((IGlobalConfig)this).GetGlobalConfigFileNameForRepository(
                repSpec,
                folderName,
                configFile,
                bAllowDownloadFromServer);
        }

        string GetServerConfigFileName(
            RepositorySpec repSpec,
            string folderName,
            string configFile,
            bool allowDownloadFromServer)
        {
            string serverFolder = GlobalConfigPath.GetServerFolder(repSpec.Server);
            string repoFolder = GlobalConfigPath.GetRepositoryFolder(repSpec.Name);

            // Download failures are logged and absorbed inside the downloader, so the lookup still
            // proceeds against whatever is already on disk.
            if (allowDownloadFromServer &&
                mServerConfigDownloader.IsGlobalConfigAvailable(repSpec.Server))
            {
                mServerConfigDownloader.DownloadPlasticGlobalConfigIfNeeded(
                    repSpec.Server,
                    GlobalConfigPath.GetServerConfigWorkspacePath(serverFolder));
            }

            string result = GetServerConfigFileName(
                serverFolder, repoFolder, folderName, configFile);

            if (File.Exists(result))
                return result;

            // Path.Combine with an empty folder name leaves the repository folder unchanged, so
            // the file is looked for directly inside it.
            result = GetServerConfigFileName(
                serverFolder, repoFolder, string.Empty, configFile);

            if (File.Exists(result))
                return result;

            // The allrepos folder is reached only after both repository-specific candidates miss.
            // It acts as the fallback for every repository on the server.
            result = GetServerConfigFileName(
                serverFolder, ALL_REPOS_FOLDER, folderName, configFile);

            if (File.Exists(result))
                return result;

            result = GetServerConfigFileName(
                serverFolder, ALL_REPOS_FOLDER, string.Empty, configFile);

            if (File.Exists(result))
                return result;

            return null;
        }

        /// <summary>
        /// This overload only builds the path and never checks that it exists.
        /// </summary>
        static string GetServerConfigFileName(
            string serverFolder,
            string repoFolder,
            string folderName,
            string configFile)
        {
            string repoConfig = Path.Combine(
                Path.Combine(
                    GlobalConfigPath.GetServerConfigWorkspacePath(serverFolder),
                    repoFolder),
                folderName);

            return Path.Combine(repoConfig, configFile);
        }

        /// <summary>
        /// A missing tree node and any exception from the connection or tree handler both yield
        /// null. Exceptions are logged only at debug level.
        /// </summary>
        static RepositorySpec GetRepositorySpec(string wkspacePath)
        {
            try
            {
                WorkspaceTreeNode treeNode = CmConnection.Get()
                    .GetWorkspaceTreeHandler().WkGetWorkspaceTreeNode(wkspacePath);

                if (treeNode == null)
                    return null;

                return treeNode.RepSpec;
            }
            catch (Exception ex)
            {
                mLog.DebugFormat(
                    "Unable to retrieve workspace root from '{0}' : {1}",
                    wkspacePath, ex.Message);
                mLog.DebugFormat(
                    "Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// The field is volatile so a change made by the testing methods is seen by other threads
        /// without locking. It starts true, so lookups are active by default.
        /// </summary>
        volatile bool mbIsEnabled = true;

        /// <summary>
        /// The downloader holds the downloaded-server set and back-off state, so both last as long
        /// as this instance.
        /// </summary>
        readonly ServerConfigDownloader mServerConfigDownloader =
            new ServerConfigDownloader();

        const string ALL_REPOS_FOLDER = "allrepos";

        static IGlobalConfig mInstance = null;
        static readonly ILog mLog = LogManager.GetLogger("GlobalConfig");
    }
}
