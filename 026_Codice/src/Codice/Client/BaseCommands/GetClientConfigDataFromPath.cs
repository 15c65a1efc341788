/*
 * Loads the ClientConfigData that configureclient will edit. It creates defaults when the file is
 * absent and moves a malformed file aside before starting fresh. Merge tools, diff tools and
 * extensions are then copied from the currently loaded ClientConfig, so reconfiguring keeps them.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public static class GetClientConfigDataFromPath
    {   
        internal static ClientConfigData GetForConfiguration(string path)
        {
            ClientConfigData result = Get(path);
            PreserveConfiguredToolsAndExtensions(result);
            return result;
        }

        /// <summary>
        /// A missing file yields defaults, taken from the loaded config if it is valid or else a
        /// new ClientConfigData, and registers the path for the later save.
        /// </summary>
        static ClientConfigData Get(string path)
        {
            path = ConfigFileLocation.GetConfigFilePathWithFallback(path, "client.conf");

            if (!File.Exists(path))
            {
                ClientConfigData defaultClientConfigData = GetDefaultClientConfigData();
                ClientConfig.InitAndSetPathForConfigureClient(defaultClientConfigData, path);
                return defaultClientConfigData;
            }

            try
            {
                ClientConfig.Init(path);
                return ClientConfig.Get().GetClientConfigData();
            }
            catch
            {
                // After a successful move, the retry finds no file and takes the default branch,
                // so the recursion goes one level deep. If the move fails, the original exception
                // is rethrown.
                if (TryBackupMalformedClientConfigFile(path))
                    return Get(path);

                throw;
            }
        }

        static bool TryBackupMalformedClientConfigFile(string path)
        {
            try
            {
                File.Move(path, GetNextBackupPath(path));
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Picks the first free name: "client.conf.old", then "client.conf.old0",
        /// "client.conf.old1" and so on.
        /// </summary>
        static string GetNextBackupPath(string path)
        {
            string firstPath = path + ".old";
            if (!File.Exists(firstPath))
                return firstPath;

            string suffix = ".old{0}";
            int i = 0;

            while (true)
            {
                string backupPath = path + string.Format(suffix, i);
                if (!File.Exists(backupPath))
                    return backupPath;

                i++;
            }
        }

        static ClientConfigData GetDefaultClientConfigData()
        {
            return ClientConfig.IsValid() ?
                ClientConfig.Get().GetClientConfigData() :
                new ClientConfigData();
        }

        static void PreserveConfiguredToolsAndExtensions(ClientConfigData newConfigData)
        {
            // Any failure reading the current config is ignored and leaves the three values as
            // they were.
            try
            {
                newConfigData.MergeTools = ClientConfig.Get().GetClientConfigData().MergeTools;
                newConfigData.DiffTools = ClientConfig.Get().GetClientConfigData().DiffTools;
                newConfigData.Extensions = ClientConfig.Get().GetClientConfigData().Extensions;
            }
            catch (Exception)
            {
            }
        }
    }
}
