/*
 * Decides whether two revisions, or a revision and a node on disk, are of kinds that can stand in
 * for each other, with a caller flag saying whether symlinks count as files.
 */
namespace Codice.Client.BaseCommands
{
    public static class AreCompatibleTypes
    {
        public static bool Revisions(
            Codice.CM.Common.RevisionInfo rev1,
            Codice.CM.Common.RevisionInfo rev2,
            bool bAreSymlinkHandledAsFiles)
        {
            // Two nulls match, but a null never matches a non-null revision.
            if (rev1 == null || rev2 == null)
                return rev1 == null && rev2 == null;

            if (rev1.Type == rev2.Type)
                return true;

            // Equal types have already returned, so a directory here is set against a
            // non-directory and fails.
            if (rev1.Type == Codice.CM.Common.EnumRevisionType.enDirectory ||
                rev2.Type == Codice.CM.Common.EnumRevisionType.enDirectory)
            {
                return false;
            }

            // A symlink set against any other non-directory type matches only when symlinks are
            // handled as files; symlink against file with the flag false gives false.
            if (rev1.Type == Codice.CM.Common.EnumRevisionType.enSymLink ||
                rev2.Type == Codice.CM.Common.EnumRevisionType.enSymLink)
            {
                return bAreSymlinkHandledAsFiles;
            }

            return true;
        }

        public static bool RevisionAndFsNode(
            Codice.CM.Common.RevisionInfo rev,
            Codice.Client.Common.FsNode fsNode,
            bool bAreSymlinkHandledAsFiles)
        {
            // A missing disk node is compatible with any revision.
            if (fsNode.IsMissing)
                return true;

            // A null revision is treated like a directory and needs a real directory on disk, not
            // a symlink to one.
            if (rev == null || rev.Type == Codice.CM.Common.EnumRevisionType.enDirectory)
                return fsNode.IsDir && !fsNode.IsSymlink;

            // Non-symlink revisions, and symlinks handled as files, need a plain non-link file on
            // disk.
            if (rev.Type != Codice.CM.Common.EnumRevisionType.enSymLink || bAreSymlinkHandledAsFiles)
                return !fsNode.IsDir && !fsNode.IsSymlink;

            // Otherwise the revision is a symlink kept as a link, and only a symlink on disk
            // matches, whether or not it also reports as a directory.
            return fsNode.IsSymlink;
        }
    }
}
