/*
 * Prepares the location for a dynamic workspace: CreateParentIfItDoesntExist makes sure the parent
 * of a not-yet-existing workspace path exists, and CleanDirectoryIfExistsAndEmpty removes an
 * existing workspace directory only when it is empty, throwing otherwise.
 */
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal static class DynamicWorkspaceDirectory
    {
        internal static void CreateParentIfItDoesntExist(string wkPath)
        {
            if (Directory.Exists(wkPath))
                return;

            // Only the parent is created; the workspace directory itself is left absent.
            string parentPath = PathHelper.GetParentPath(wkPath);

            if (string.IsNullOrEmpty(parentPath))
                return;

            if (Directory.Exists(parentPath))
                return;

            Directory.CreateDirectory(parentPath);
        }

        internal static void CleanDirectoryIfExistsAndEmpty(string wkPath)
        {
            if (!Directory.Exists(wkPath))
                return;

            DirectoryInfo dirInfo = new DirectoryInfo(wkPath);

            if (dirInfo.GetFiles().Length > 0 || dirInfo.GetDirectories().Length > 0)
            {
                throw new CmClientException(
                    "MKWORKSPACE_DYNAMIC_ALREADY_EXISTS", wkPath);
            }

            dirInfo.Delete();
        }
    }
}
