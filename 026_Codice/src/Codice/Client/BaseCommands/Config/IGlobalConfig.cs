/*
 * Declares the global configuration operations for a server: a testing switch, an availability
 * check, a download when needed, and resolving a config file name for a repository or a workspace.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Config
{
    public interface IGlobalConfig
    {
        void EnableForTesting();
        void DisableForTesting();
        bool IsGlobalConfigAvailable(string server);
        void DownloadGlobalConfigIfNeeded(string server);
        /// <summary>
        /// The final flag chooses whether resolving may fetch from the server.
        /// </summary>
        string GetGlobalConfigFileNameForRepository(RepositorySpec repSpec, string folderName, string configFile, bool bAllowDownloadFromServer);
        string GetGlobalConfigFileNameForWorkspace(string wkPath, string folderName, string configFile, bool bAllowDownloadFromServer);
    }
}
