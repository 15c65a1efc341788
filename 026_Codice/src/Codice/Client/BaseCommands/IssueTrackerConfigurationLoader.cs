using System.IO;
using System.Xml.Serialization;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the stored configuration of an issue tracker from the global config: the file
    /// "issuetracker/{name}.conf" of one repository, or the one shared by all repositories of a
    /// server. Null when no such file exists.
    /// </summary>
    public static class IssueTrackerConfigurationLoader
    {
        public static IssueTrackerConfiguration LoadAllReposConfig(
            IGlobalConfig globalConfig, string serverName, string issueTrackerName,
            bool bAllowDownloadFromServer)
        {
            RepositorySpec allRepos = new RepositorySpec();
            allRepos.Server = serverName;
            allRepos.Name = GlobalConfigPath.ALLREPOS_FOLDER_NAME;

            return LoadConfig(globalConfig, allRepos, issueTrackerName, bAllowDownloadFromServer);
        }

        public static IssueTrackerConfiguration LoadConfig(
            IGlobalConfig globalConfig, RepositorySpec repSpec, string issueTrackerName,
            bool bAllowDownloadFromServer)
        {
            string configFile = globalConfig.GetGlobalConfigFileNameForRepository(
                repSpec, CONFIG_FOLDER, issueTrackerName + ".conf", bAllowDownloadFromServer);

            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
                return null;

            using (FileStream stream = File.OpenRead(configFile))
            {
                return (IssueTrackerConfiguration)new XmlSerializer(
                    typeof(IssueTrackerConfiguration)).Deserialize(stream);
            }
        }

        const string CONFIG_FOLDER = "issuetracker";
    }
}
