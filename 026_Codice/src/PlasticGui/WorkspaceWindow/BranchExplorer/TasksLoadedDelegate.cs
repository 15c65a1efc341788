/*
 * Parameterless callback signature for when tasks have loaded.
 */
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public delegate void TasksLoadedDelegate();
}
