/*
 * Lists the ways a directory child can differ between two directory revisions.
 */
namespace Codice.Client.BaseCommands.Differences
{
    public enum ChildrenItemChangeType
    {
        Added,
        Removed,
        Deleted,
        Renamed,
        ModifiedRevisionId,
        ModifiedFilePerm,
        ModifiedXlinkTarget
    }
}
