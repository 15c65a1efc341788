/*
 * Enumerates the kinds of changelist operation, with None as the zero value.
 */
namespace Codice.Client.BaseCommands.Changelist
{
    public enum ChangelistOperation
    {
        None,
        Create,
        Delete,
        Edit,
        Add,
        Rm,
        List
    }
}
