/*
 * Records whether a workspace is flagged for a full update, using only the presence of an empty
 * marker file in the workspace configuration folder. Enable creates the file, Disable deletes it,
 * and IsEnabled checks whether it exists. Enable and Disable return early and log when the flag is
 * already in the requested state, so repeated calls are harmless.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Configuration
{
    public static class FullUpdateFlagStorage
    {
        public static void Enable(WorkspaceInfo wkInfo)
        {
            string filePath = GetFilePath(wkInfo);
            if (File.Exists(filePath))
            {
                mLog.InfoFormat("The full update for workspace '{0}' is already enabled.", wkInfo.ClientPath);
                return;
            }

            // The contents are never read; only the file's existence carries the flag, so an empty
            // file is enough.
            File.WriteAllText(filePath, String.Empty);

            mLog.InfoFormat("The full update for workspace '{0}' was enabled.", wkInfo.ClientPath);
        }

        public static void Disable(WorkspaceInfo wkInfo)
        {
            string filePath = GetFilePath(wkInfo);
            if (!File.Exists(filePath))
            {
                mLog.InfoFormat("The full update for workspace '{0}' is already disabled.", wkInfo.ClientPath);
                return;
            }

            File.Delete(filePath);

            mLog.InfoFormat("The full update for workspace '{0}' was disabled.", wkInfo.ClientPath);
        }

        public static bool IsEnabled(WorkspaceInfo wkInfo)
        {
            string filePath = GetFilePath(wkInfo);
            // A missing configuration folder or marker file both read as disabled.
            return File.Exists(filePath);
        }

        static string GetFilePath(WorkspaceInfo wkInfo)
        {
            string wkConfigPath = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            return Path.Combine(wkConfigPath, PLASTIC_WORKSPACE_FULL_UPDATE_CONFIG);
        }

        const string PLASTIC_WORKSPACE_FULL_UPDATE_CONFIG = "plastic.fullupdate";

        static readonly ILog mLog = LogManager.GetLogger("gluon");
    }
}
