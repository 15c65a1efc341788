/*
 * Three ways to resolve a directory conflict: keep the source, keep the destination, or rename.
 */
namespace Codice.Client.BaseCommands.Merge
{
    public enum DirectoryConflictResolveActions
    {
        KeepSource,
        KeepDestination,
        Rename
    }
}
