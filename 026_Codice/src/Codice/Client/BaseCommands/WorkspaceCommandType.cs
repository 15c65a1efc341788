/*
 * Tells whether a workspace command runs in standard or partial mode.
 */
namespace Codice.Client.BaseCommands
{
    public enum WorkspaceCommandType
    {
        Standard,
        Partial
    }
}
