/*
 * Ways a filter rule can match an item: by name, extension or full path.
 */
namespace Codice.Client.BaseCommands
{
    public enum FilterActions
    {
        ByName,
        ByExtension,
        ByFullPath
    }
}
