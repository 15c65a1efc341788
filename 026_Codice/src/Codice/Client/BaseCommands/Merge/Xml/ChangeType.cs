/*
 * Lists four kinds of change: added, deleted, moved and changed.
 */
namespace Codice.Client.BaseCommands.Merge.Xml
{
    public enum ChangeType
    {
        Added,
        Deleted,
        Moved,
        Changed
    }
}
