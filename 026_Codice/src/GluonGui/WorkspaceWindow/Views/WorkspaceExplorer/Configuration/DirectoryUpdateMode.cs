/*
 * Whether directory contents update automatically or only on request.
 */
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public enum DirectoryUpdateMode
    {
        Automatic,
        Manual
    }
}
