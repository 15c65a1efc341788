/*
 * Implements IPlasticConfigAPI by forwarding each call to an existing store: the client
 * configuration data, the PlasticGuiConfig singleton, the client config, and the sync view actions
 * and data store. The workspace setters write to disk immediately instead of batching changes.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Sync;
using System.IO;

namespace PlasticGui
{
    public class PlasticConfigAPI : IPlasticConfigAPI
    {
        public void SaveDefaultWorkspace(string wkPath)
        {
            ClientConfigData.SaveDefaultWorkspace(wkPath);
        }

        /// <summary>
        /// Stores the parent directory of the workspace as the default root, not the workspace
        /// itself, then saves the whole GUI config file.
        /// </summary>
        public void SaveDefaultWorkspaceRoot(string wkPath)
        {
            PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot =
                WorkspacePath.GetParentDirectory(wkPath, Path.DirectorySeparatorChar);

            PlasticGuiConfig.Get().Save();
        }

        public void SaveLastOpenedWorkspace(string wkPath)
        {
            PlasticGuiConfig.Get().Configuration.CurrentWorkspace = wkPath;
            PlasticGuiConfig.Get().Save();
        }

        public void CreateSyncView(string syncViewName, RepositorySpec source, RepositorySpec target)
        {
            SyncViewActions.CreateaSyncView(
                syncViewName,
                source,
                target);
        }

        public List<SyncView> ReadSyncViews()
        {
            return SyncViewDataStore.ReadSyncViews();
        }

        public string GetClientConfServer()
        {
            return ClientConfig.Get().GetDefaultServer();
        }
    }
}
