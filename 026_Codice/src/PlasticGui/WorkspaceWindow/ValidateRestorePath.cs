/*
 * Validates a restore target and returns the first failing rule's localized message through
 * errorMessage, which is null on success. The target must be non-empty, inside the workspace
 * according to PathHelper.IsParentOf, not an existing file or directory, and have an existing
 * parent.
 */
using System.IO;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class ValidateRestorePath
    {
        public static bool Check(string wkPath, string restorePath, out string errorMessage)
        {
            if (string.IsNullOrEmpty(restorePath) ||
                !IsInside(wkPath, restorePath))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterValidRestorePath);
                return false;
            }

            if (IsPathAlreadyUsed(restorePath))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.RestorePathShouldNotExist);
                return false;
            }

            // Directory.GetParent is only reached after the non-empty and inside-workspace checks
            // have passed.
            if (!IsPathAlreadyUsed(Directory.GetParent(restorePath).FullName))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.RestorePathParentShouldExist);
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// GetProposedRestorePath also uses this to test each candidate name, so both agree on what
        /// counts as taken.
        /// </summary>
        internal static bool IsPathAlreadyUsed(string restorePath)
        {
            return File.Exists(restorePath) || Directory.Exists(restorePath);
        }

        static bool IsInside(string folder, string path)
        {
            return PathHelper.IsParentOf(folder, path);
        }
    }
}
