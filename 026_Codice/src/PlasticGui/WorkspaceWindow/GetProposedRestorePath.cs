/*
 * Proposes a restore location that does not exist yet. It puts the target's name under the nearest
 * existing ancestor directory, then tries suffixes _2, _3 and so on before the extension until
 * ValidateRestorePath.IsPathAlreadyUsed reports the path free.
 */
using System.IO;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class GetProposedRestorePath
    {
        public static string For(string restorePath)
        {
            string existingParentPath = GetExistingRestoreParentPath(restorePath);
            string result = Path.Combine(
                existingParentPath,
                Path.GetFileName(restorePath));
            string proposedPath = result;

            int i = 2;
            while (ValidateRestorePath.IsPathAlreadyUsed(proposedPath))
            {
                string directoryName = Path.GetDirectoryName(proposedPath);
                // The base name is always taken from the original restorePath, so "data.txt"
                // becomes "data_2.txt" and then "data_3.txt", never "data_2_3.txt".
                string fileName = Path.GetFileNameWithoutExtension(restorePath)+"_"+i +
                                  Path.GetExtension(restorePath);
                proposedPath = Path.Combine(directoryName, fileName);
                ++i;
            }

            return proposedPath;
        }

        static string GetExistingRestoreParentPath(string restorePath)
        {
            string result = restorePath;

            do
            {
                // The climb starts at the parent, so restorePath itself is never returned as the
                // existing ancestor, even when it is a directory.
                result = PathHelper.GetParentPath(result);
            } while (!Directory.Exists(result));

            return result;
        }
    }
}
