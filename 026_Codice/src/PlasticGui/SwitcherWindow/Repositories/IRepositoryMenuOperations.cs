/*
 * Actions offered by the repositories menu. GetSelectedRepositories returns the current selection,
 * while every other operation takes no arguments and returns nothing.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public interface IRepositoryMenuOperations
    {
        List<RepositoryInfo> GetSelectedRepositories();
        void CreateSyncView();
        void CreateRepository();
        void CreateWorkspace();
        void OpenRepository();
        void DownloadRepository();
        void RenameRepository();
        void DeleteRepository();
        void UndeleteRepository();
        void ViewPathPermissions();
        void ViewPermissions();
        void ViewRepositoryServerPermissions();
    }
}
