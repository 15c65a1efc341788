/*
 * Kinds of path filter: ignored, cloaked and hidden-changes items.
 */
namespace Codice.Client.BaseCommands
{
    public enum FilterTypes
    {
        Ignored,
        Cloaked,
        HiddenChanges
    }
}
