/*
 * Parameterless callback signature for refreshing the workspaces.
 */
namespace PlasticGui
{
    public delegate void WorkspacesRefresh();
}
