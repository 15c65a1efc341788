/*
 * Reads server alias pairs from serveralias.conf. It reads first the file located by
 * ConfigFileLocation, then, if the client config is initialized and names a workspace server, the
 * file in the "allrepos" folder under that server's global config path. Local entries come first
 * in the result, and ServerAliases returns the first match, so a local entry wins over a global
 * one for the same server. A missing file adds no entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;

using PlasticPipe;
using Codice.Utils;

namespace Codice.Client.Common.Connection.ServerAlias
{
    internal static class ServerAliasLoader
    {
        internal static List<ServerAlias> Load(BuildPlasticServer buildPlasticServer)
        {
            List<ServerAlias> result = new List<ServerAlias>();

            string localWorkspaceConfigFile = ConfigFileLocation.GetConfigFilePath(SERVERALIAS_CONFIG_FILE_NAME);
            result.AddRange(LoadFromFile(localWorkspaceConfigFile, buildPlasticServer));

            if (!ClientConfig.Get().IsInitialized())
                return result;

            if (String.IsNullOrEmpty(ClientConfig.Get().GetWorkspaceServer()))
                return result;

            string globalServerConfigFile = GetGlobalConfigFileName(
                ClientConfig.Get().GetWorkspaceServer(), SERVERALIAS_CONFIG_FILE_NAME);

            result.AddRange(LoadFromFile(globalServerConfigFile, buildPlasticServer));
            return result;
        }

        /// <summary>
        /// Lines are trimmed, then blank lines and lines starting with # or // are skipped;
        /// malformed lines are logged and dropped without stopping the read.
        /// </summary>
        static List<ServerAlias> LoadFromFile(string file, BuildPlasticServer buildPlasticServer)
        {
            List<ServerAlias> result = new List<ServerAlias>();

            if (!File.Exists(file))
                return result;

            using (StreamReader reader = new StreamReader(file))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == String.Empty || line.StartsWith("#") || line.StartsWith("//"))
                        continue;

                    ServerAlias alias = Parse(file, line, buildPlasticServer);
                    if (alias != null)
                        result.Add(alias);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on spaces only, dropping empty pieces, so "a  b" gives two entries but
        /// "a&lt;tab&gt;b" is one entry and is rejected. Example: "srvA:8087 srvB:8087" gives
        /// Server srvA:8087 and Alias srvB:8087, while one token or three tokens log an error and
        /// return null.
        /// </summary>
        static ServerAlias Parse(string fileName, string line, BuildPlasticServer buildPlasticServer)
        {
            string[] split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length > 2)
            {
                mLog.ErrorFormat(
                    "Malformed alias entry in {0}. Can't handle more than 2 server entries per line - [{1}]",
                    fileName, line);
                return null;
            }

            if (split.Length < 2)
            {
                mLog.ErrorFormat(
                    "Malformed alias entry in {0}. Server and alias must be defined, " +
                    "but only one entry detected. Two entries separated by blank space expected - [{1}]",
                    fileName, line);
                return null;
            }

            ServerAlias result = new ServerAlias(
                buildPlasticServer.FromString(split[0]),
                buildPlasticServer.FromString(split[1]));

            if (result == null)
            {
                mLog.ErrorFormat(
                    "Malformed alias entry in {0}. Can't parse line - [{1}]",
                    fileName, line);
            }

            return result;
        }

        /// <summary>
        /// The resulting path is the server's config workspace path, then "allrepos", then the file
        /// name.
        /// </summary>
        static string GetGlobalConfigFileName(string repServer, string configFile)
        {
            mLog.DebugFormat("Getting the server config for repository server '{0}', config file '{1}'",
                repServer, configFile);

            string serverFolder = GlobalConfigPath.GetServerFolder(repServer);
            string serverConfig = GlobalConfigPath.GetServerConfigWorkspacePath(serverFolder);
            string configPath = Path.Combine(serverConfig, "allrepos");
            return Path.Combine(configPath, configFile);
        }

        const string SERVERALIAS_CONFIG_FILE_NAME = "serveralias.conf";

        static readonly ILog mLog = LogManager.GetLogger("ServerAlias");
    }
}
