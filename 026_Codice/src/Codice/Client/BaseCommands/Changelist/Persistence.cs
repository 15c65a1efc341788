/*
 * Enumerates the persistence settings of a changelist, with Unchanged as the zero value.
 */
namespace Codice.Client.BaseCommands.Changelist
{
    public enum Persistence
    {
        Unchanged,
        Persistent,
        NonPersistent,
        Volatile
    }
}
