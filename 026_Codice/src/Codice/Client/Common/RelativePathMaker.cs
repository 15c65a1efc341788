/*
 * Turns a target path into one relative to a base directory by splitting both on the given
 * separator and walking their shared leading segments. MakeRelative handles the shortcut cases: no
 * base, identical paths and UNC-style targets. Otherwise it defers to
 * ConvertToCurrentLocationRelative and maps an empty result to ".". When the two paths share no
 * leading segment, the target comes back unchanged.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Codice.Utils;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class RelativePathMaker
    {
        public static string MakeRelative(
            string fromDir,
            string targetPath,
            char dirSep)
        {
            // An empty or null base gives nothing to be relative to, so the target is returned as
            // given.
            if (string.IsNullOrEmpty(fromDir))
                return targetPath;

            if (PathHelper.GetPathComparer().Equals(fromDir, targetPath))
                return ".";

            // UNC-style targets such as \\server\share are returned unchanged and never made
            // relative.
            if (IsNetworkLocation(targetPath))
                return targetPath;

            string result = ConvertToCurrentLocationRelative(fromDir, targetPath, dirSep);

            // An empty result happens when the paths match except for trailing separators, e.g.
            // "/a/b/" against "/a/b".
            if (result.Equals(string.Empty))
                return ".";

            return result;
        }

        static bool IsNetworkLocation(string wkPath)
        {
            if (wkPath.Length > 2 && wkPath[0] == '\\' && wkPath[1] == '\\')
                return true;

            return false;
        }

        static string ConvertToCurrentLocationRelative(
            string fromDir,
            string targetPath,
            char dirSep)
        {
            string sFromDirCleanEndings = fromDir.TrimEnd(new char[] { dirSep });
            string[] fromFolders = sFromDirCleanEndings.Split(new char[] { dirSep });

            string sTargetCleanEndings = targetPath.TrimEnd(new char[] { dirSep });
            string[] targetFolders = sTargetCleanEndings.Split(new char[] { dirSep });

            if (fromFolders.Length == 0
                || targetFolders.Length == 0)
                return targetPath;

            int uEqualParts = 0;

            int uLength = (fromFolders.Length < targetFolders.Length)
                ? fromFolders.Length
                : targetFolders.Length;

            IEqualityComparer<string> comparer = PathHelper.GetPathComparer();

            for (int i = 0; i < uLength; i++)
            {
                if (!comparer.Equals(
                        fromFolders[i],
                        targetFolders[i]))
                    break;

                uEqualParts++;
            }

            // For example "C:\x" against "D:\y" differs at the first segment, so nothing is shared
            // and the target is returned whole.
            if (uEqualParts == 0)
                return targetPath;

            StringBuilder returnRelativeTo = new StringBuilder();

            // Example with '/': "/a/b/c" and "/a/b/d/e" split into ["", "a", "b", "c"] and ["",
            // "a", "b", "d", "e"]. Three parts match, so one "../" is added, then "d/" and "e/",
            // and trimming gives "../d/e".
            for (int i = uEqualParts; i < fromFolders.Length; i++)
                returnRelativeTo.Append(".." + dirSep);

            for (int i = uEqualParts; i < targetFolders.Length; i++)
                returnRelativeTo.Append(targetFolders[i] + dirSep);

            return returnRelativeTo.ToString().TrimEnd(new char[] { dirSep });
        }
    }
}
