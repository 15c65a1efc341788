/*
 * Builds folder paths and folder-name forms for the global configuration stored under the user
 * config folder.
 */
using System.IO;

using Codice.Utils;

namespace Codice.Client.Common
{
    public static class GlobalConfigPath
    {
        public const string ALLREPOS_FOLDER_NAME = "allrepos";
        public const string WORKSPACE_TREE_FOLDER_NAME = "workspacetree";

        public static string GetGlobalConfigWorkspaceBasePath()
        {
            return Path.Combine(UserConfigFolder.GetFolder(), GLOBAL_CONFIG_FOLDER_NAME);
        }

        public static string GetServerConfigWorkspacePath(string serverFolder)
        {
            return Path.Combine(GetGlobalConfigWorkspaceBasePath(), serverFolder);
        }

        public static string GetServerFolder(string server)
        {
            return server.Replace(SSL_SEPARATOR, "_").Replace(PORT_SEPARATOR, '_');
        }

        /// <summary>
        /// Slashes become dashes, so "team/project" gives "team-project".
        /// </summary>
        public static string GetRepositoryFolder(string repository)
        {
            return repository.Replace("/", "-");
        }

        const string GLOBAL_CONFIG_FOLDER_NAME = "globalconfig";

        const char PORT_SEPARATOR = ':';
        const string SSL_SEPARATOR = "://";
    }
}
