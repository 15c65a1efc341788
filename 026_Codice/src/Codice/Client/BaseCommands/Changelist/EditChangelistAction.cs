/*
 * Enumerates the edits a changelist can take, with None as the zero value.
 */
namespace Codice.Client.BaseCommands.Changelist
{
    public enum EditChangelistAction
    {
        None,
        Rename,
        Description
    }
}
