/*
 * Scope a filter applies to; Workspace is an alias of CurrentWorkspace.
 */
namespace Codice.Client.BaseCommands
{
    public enum FilterMode
    {
        CurrentWorkspace,
        Workspace = CurrentWorkspace,
        AllWorkspaces
    }
}
