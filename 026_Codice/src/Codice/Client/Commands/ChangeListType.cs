/*
 * The kinds of change list: default, user-defined, hidden changes and merge.
 */
namespace Codice.Client.Commands
{
    public enum ChangeListType
    {
        Default,
        UserDefined,
        HiddenChanges,
        Merge
    }
}
