/*
 * Git tree entry modes as octal strings for directories, regular, executable and group-writable
 * files, symlinks and submodule links; DIRECTORY_REDUCED is the directory mode without its leading
 * zero.
 */
namespace Codice.Foreign
{
    public class GitFsProtections
    {
        public const string DIRECTORY = "040000";
        public const string NON_EXECUTABLE_FILE = "100644";
        public const string EXECUTABLE_FILE = "100755";
        public const string SYMLINK = "120000";
        public const string LINK = "160000";

        public const string NON_EXECUTABLE_GROUP_WRITABLE_FILE = "100664";

        internal const string DIRECTORY_REDUCED = "40000";
    }
}
