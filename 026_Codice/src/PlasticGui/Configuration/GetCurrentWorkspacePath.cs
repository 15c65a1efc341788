/*
 * Picks the workspace path that the GUI should open. It first uses a path injected for tests, then
 * the GUI configuration's current workspace, then the client configuration's current workspace,
 * and finally the first workspace in the workspace store. A configured path is used only if
 * Plastic.API resolves it to a workspace. Null is returned when nothing is configured and no
 * workspaces exist.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using System.Collections.Generic;

namespace PlasticGui.Configuration
{
    public static class GetCurrentWorkspacePath
    {
        /// <summary>
        /// Once set to a non-null path, this path is returned by FromConfig without any check; it
        /// stays in a static field shared by all callers.
        /// </summary>
        public static void InitForTesting(string configPath)
        {
            mConfigPath = configPath;
        }

        public static string FromConfig()
        {
            if (mConfigPath != null)
                return mConfigPath;

            string currentWorkspace = PlasticGuiConfig.Get().Configuration.CurrentWorkspace;
            if (IsValidWorkspace(currentWorkspace))
                return currentWorkspace;

            currentWorkspace = ClientConfig.Get().GetCurrentWorkspace();
            if (IsValidWorkspace(currentWorkspace))
                return currentWorkspace;

            // Last fallback: the store's first entry. For example, with stored workspaces at paths
            // A and B and no valid configured path, FromConfig returns A's ClientPath.
            List<WorkspaceInfo> wksList = WorkspaceDataStore.Get().GetWorkspaces();
            if (wksList.Count == 0)
                return null;

            return wksList[0].ClientPath;
        }

        /// <summary>
        /// Empty or null paths are rejected before any API call. Otherwise the path is valid only
        /// when GetWorkspaceFromPath finds a workspace for it.
        /// </summary>
        static bool IsValidWorkspace(string wkPath)
        {
            if (string.IsNullOrEmpty(wkPath))
                return false;

            return Plastic.API.GetWorkspaceFromPath(wkPath) != null;
        }

        static string mConfigPath;
    }
}
