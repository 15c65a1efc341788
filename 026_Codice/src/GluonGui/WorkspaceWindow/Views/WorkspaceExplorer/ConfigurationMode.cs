/*
 * The explorer view is in Explorer or Configuration mode. Explorer is the zero default.
 */
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public enum ConfigurationMode
    {
        Explorer,
        Configuration
    }
}
