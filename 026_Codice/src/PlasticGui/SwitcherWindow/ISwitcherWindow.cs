/*
 * Lets a caller show the workspaces view with a given workspace selected.
 */
using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow
{
    public interface ISwitcherWindow
    {
        void ShowWorkspacesView(WorkspaceInfo workspaceToSelect);
    }
}
