/*
 * Lists four kinds of item: file, directory, symlink and xlink.
 */
namespace Codice.Client.BaseCommands.Merge.Xml
{
    public enum ItemType
    {
        File,
        Directory,
        Symlink,
        Xlink
    }
}
