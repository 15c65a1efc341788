/*
 * Names four operations: checkin, undo checkout, shelve and apply local changes.
 */
namespace Codice.Client.BaseCommands
{
    public enum DependenciesOperation
    {
        Checkin,
        UndoCheckout,
        Shelve,
        ApplyLocalChanges
    }
}
