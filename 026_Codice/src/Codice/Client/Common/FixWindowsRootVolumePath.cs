/*
 * On Windows, turns a bare drive designator such as "C:" into its root path "C:\" by appending the
 * separator; any other path is returned unchanged.
 */
using System.IO;

using Codice.Utils;

namespace Codice.Client.Common
{
    public static class FixWindowsRootVolumePath
    {
        public static string Fix(string path)
        {
            if (PlatformIdentifier.IsWindows()
                && path.Length == TARGET_PATH_LENGTH
                && path[INDEX_2_CHAR] == ':')
                return path + Path.DirectorySeparatorChar;

            return path;
        }

        const int INDEX_2_CHAR = 1;
        const int TARGET_PATH_LENGTH = 2;
    }
}
