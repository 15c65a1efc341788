/*
 * Builds server profiles and writes server, working mode and security settings into the client
 * configuration. Each save method reads the current ClientConfigData, changes only the
 * authentication fields, and saves the whole object back, so unrelated settings are kept.
 * FillConfigData holds the shared field mapping used by the save and remove paths.
 */
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.Common;

namespace PlasticGui.Configuration.TeamEdition
{
    public static class ConfigurationActions
    {
        public static ServerProfile BuildProfile(
            string server,
            SEIDWorkingMode mode, 
            string user,
            string password)
        {
            // The user and password are encoded into the mode's security string before the profile
            // is created.
            string securityConfigStr = UserInfo.GetSecurityConfigStr(
                mode, user, password);

            return ProfileManager.CreateProfile(
                server, mode, securityConfigStr);
        }

        /// <summary>
        /// Copies the profile's working mode and security string onto a profile for the server
        /// named "local".
        /// </summary>
        public static ServerProfile BuildLocalServerProfile(
            ServerProfile profile)
        {
            SEIDWorkingMode workingMode =
               SEIDWorkingModeConverter.GetEnumWorkingMode(
                   profile.WorkingMode);

            return ProfileManager.CreateProfile(
                "local", 
                workingMode,
                profile.SecurityConfig);
        }

        public static void SaveClientConfig(
            string server,
            SEIDWorkingMode mode,
            string user,
            string password)
        {
            // Saves with an empty proxy, which clears the cache server.
            SaveClientConfig(server, mode, user, password, string.Empty);
        }

        public static void SaveClientConfig(
            string server,
            SEIDWorkingMode mode, 
            string user,
            string password,
            string proxy)
        {
            ClientConfigData configData = ConfigurationChecker.GetClientConfigData();

            FillConfigData(server, mode, user, password, proxy, configData);

            ClientConfig.Get().Save(configData);
        }

        /// <summary>
        /// Copies the profile's strings directly, without re-encoding the security configuration;
        /// the cache server and the other fields are left as they are.
        /// </summary>
        public static void SaveProfileToClientConfig(ServerProfile profile)
        {
            ClientConfigData configData = ConfigurationChecker.GetClientConfigData();

            configData.WorkspaceServer = profile.Server;
            configData.WorkingMode = profile.WorkingMode;
            configData.SecurityConfig = profile.SecurityConfig;

            ClientConfig.Get().Save(configData);
        }

        public static void FillConfigData(
            string server,
            SEIDWorkingMode mode,
            string user,
            string password,
            string proxyServer,
            ClientConfigData configData)
        {
            // Fills in the language only when none is set, so a language the user chose is not
            // overwritten.
            if (string.IsNullOrEmpty(configData.Language))
                configData.Language = GetLanguage.FromCurrentCulture();

            configData.WorkspaceServer = server;
            configData.WorkingMode = mode.ToString();
            configData.SecurityConfig =
                UserInfo.GetSecurityConfigStr(mode, user, password);
            // An empty proxyServer empties the cache server.
            configData.CacheServer = proxyServer;
        }

        public static void RemoveFromClientConfig(
            string server,
            SEIDWorkingMode mode,
            string user,
            string password)
        {
            ClientConfigData configData = ConfigurationChecker.GetClientConfigData();

            // Writes the server and then blanks the working mode and security string. The
            // configured server stays, and the cache server is cleared because an empty proxy is
            // passed.
            FillConfigData(server, mode, user, password, string.Empty, configData);

            configData.SecurityConfig = string.Empty;
            configData.WorkingMode = string.Empty;

            ClientConfig.Get().Save(configData);
        }

        public static void ClearAuthInfoFromClientConfig()
        {
            ClientConfigData configData = ConfigurationChecker.GetClientConfigData();

            // Unlike RemoveFromClientConfig, this sets the server as well as the auth fields to
            // null.
            configData.WorkspaceServer = null;
            configData.WorkingMode = null;
            configData.SecurityConfig = null;

            ClientConfig.Get().Save(configData);
        }

        static readonly ILog mLog = LogManager.GetLogger("ConfigurationActions");
    }
}
