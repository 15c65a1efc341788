/*
 * Contract for saving default and last opened workspace paths, creating and reading sync views
 * between a source and a target repository, and reading the server from client configuration.
 */
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Sync;

namespace PlasticGui
{
    public interface IPlasticConfigAPI
    {
        void SaveDefaultWorkspace(string wkPath);
        void SaveDefaultWorkspaceRoot(string wkPath);
        void SaveLastOpenedWorkspace(string wkPath);

        void CreateSyncView(
            string syncViewName,
            RepositorySpec source,
            RepositorySpec target);

        System.Collections.Generic.List<SyncView> ReadSyncViews();

        string GetClientConfServer();
    }
}
