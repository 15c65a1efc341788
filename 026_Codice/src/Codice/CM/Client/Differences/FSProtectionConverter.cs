/*
 * Turns an integer file-protection value into a ten-character Unix-style mode string such as
 * "drwxr-xr-x". The value -1 instead yields a localized "not defined" text. The public int
 * overload casts other values to Mono.Unix.Native FilePermissions. The private overload then
 * writes one file-type character followed by nine permission characters, in owner, group and
 * others order, each as read, write, execute.
 */
using System.Text;

using Mono.Unix.Native;

namespace Codice.CM.Client.Differences
{
    public class FSProtectionConverter
    {
        /// <summary>
        /// Length of every string built from a real permission value: one file-type character plus
        /// nine permission characters.
        /// </summary>
        public const int DEFINED_FS_PROTECTIONS_STRING_SIZE = 10;
        public static string GetUnixPermissionsString(int fsProtection)
        {
            // -1 is the marker for a value that carries no protection; every other integer,
            // negative or not, is cast and decoded.
            if (fsProtection == -1)
            {
                return DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NotDefinedFSProtection);
            }
            else
            {
                return GetUnixPermissionsString((FilePermissions)fsProtection);
            }
        }

        static string GetUnixPermissionsString(FilePermissions permissions)
        {
            StringBuilder permissionsString = new StringBuilder();

            // Example: S_IFDIR | 0755 (octal 040755, decimal 16877) gives 'd', then "rwx", "r-x",
            // "r-x", producing "drwxr-xr-x".
            permissionsString.Append(GetFileType(permissions));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IRUSR, 
                    permissions, 'r'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IWUSR, 
                    permissions, 'w'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IXUSR, 
                    permissions, 'x'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IRGRP, 
                    permissions, 'r'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IWGRP, 
                    permissions, 'w'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IXGRP, 
                    permissions, 'x'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IROTH, 
                    permissions, 'r'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IWOTH, 
                    permissions, 'w'));
            permissionsString.Append(
                GetPermissionCharIfFlagEnabled(
                    FilePermissions.S_IXOTH, 
                    permissions, 'x'));

            return permissionsString.ToString();
        }

        static char GetFileType(FilePermissions permissions)
        {
            // The order matters because POSIX type codes share bits: a block device (060000) also
            // contains the directory (040000) and character-device (020000) bits, and a socket
            // (0140000) contains the directory bit, so multi-bit types are tested before the codes
            // they include. A regular file (0100000) matches none of these tests and falls through
            // to '-'.
            if ((permissions & FilePermissions.S_IFBLK) == FilePermissions.S_IFBLK)
                return 'b';
            else if ((permissions & FilePermissions.S_IFLNK) == FilePermissions.S_IFLNK)
                return 'l';
            else if ((permissions & FilePermissions.S_IFCHR) == FilePermissions.S_IFCHR)
                return 'c';
            else if ((permissions & FilePermissions.S_IFIFO) == FilePermissions.S_IFIFO)
                return 'p';
            else if ((permissions & FilePermissions.S_IFSOCK) == FilePermissions.S_IFSOCK)
                return 's';
            else if ((permissions & FilePermissions.S_IFDIR) == FilePermissions.S_IFDIR)
                return 'd';
            return '-';
        }

        static char GetPermissionCharIfFlagEnabled(
            FilePermissions flag, 
            FilePermissions permissions, 
            char permissionChar)
        {
            // The flag must be fully present in the value; for the single-bit permission flags
            // this is a plain bit test.
            if ((flag & permissions) == flag)
                return permissionChar;
            return '-';
        }
    }
}
