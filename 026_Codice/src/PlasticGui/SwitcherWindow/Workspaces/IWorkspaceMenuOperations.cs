/*
 * Actions offered by the workspaces menu. GetSelectedWorkspaces returns the current selection, and
 * the remaining actions take no arguments.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public interface IWorkspaceMenuOperations
    {
        List<WorkspaceInfo> GetSelectedWorkspaces();
        void OpenWorkspace();
        void OpenWorkspaceInANewWindow();
        void CreateWorkspace();
        void RenameWorkspace();
        void DeleteWorkspace();
    }
}
