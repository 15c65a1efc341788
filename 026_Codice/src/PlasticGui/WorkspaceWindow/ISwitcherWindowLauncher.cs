/*
 * Opens the switcher window at either its workspaces view or its repositories view.
 */
namespace PlasticGui.WorkspaceWindow
{
    public interface ISwitcherWindowLauncher
    {
        void ShowWorkspacesView();
        void ShowRepositoriesView();
    }
}
