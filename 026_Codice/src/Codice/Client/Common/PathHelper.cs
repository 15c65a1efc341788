/*
 * Static string helpers for paths that use either a backslash or a slash. When no separator is
 * passed, it is inferred from the text, and a backslash anywhere wins. Equality, prefix and sort
 * choices all follow one process-wide case rule. IsCaseInsensitiveFs computes that rule lazily and
 * caches it, and SetCaseInsensitive and ResetCaseInsensitive override or clear it. Only
 * GetRootFolderFromFileListOnDisk checks the disk, and the Mac case rule reads client
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;

using Codice.Utils;
using Codice.LogWrapper;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class PathHelper
    {
        public const string CURRENT_DIR = ".";
        public const string PARENT_DIR = "..";

        /// <summary>
        /// Forces the case rule for the whole process until ResetCaseInsensitive is called; the two
        /// static fields are written without locking.
        /// </summary>
        public static void SetCaseInsensitive(bool caseInsensitive)
        {
            mIsCaseInsensitiveFsInitialized = true;
            mIsCaseInsensitiveFs = caseInsensitive;
        }

        public static void ResetCaseInsensitive()
        {
            mIsCaseInsensitiveFsInitialized = false;
        }

        /// <summary>
        /// Windows is always case-insensitive, a Mac is insensitive unless client configuration
        /// says otherwise, and every other platform is case-sensitive, since &amp;&amp; binds
        /// before ||. The answer is cached after the first call.
        /// </summary>
        public static bool IsCaseInsensitiveFs()
        {
            if (!mIsCaseInsensitiveFsInitialized)
            {
                mIsCaseInsensitiveFs =
                    PlatformIdentifier.IsWindows() ||
                    PlatformIdentifier.IsMac() && !IsMacCaseSensitiveFs();

                mIsCaseInsensitiveFsInitialized = true;
            }

            return mIsCaseInsensitiveFs;
        }
        
        public static bool IsCaseInsensitiveFsSameName(string oldPath, string newPath)
        {
            return IsCaseInsensitiveFs() && string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase);
        }

        public static string RemoveLastSlash(string path, char separator)
        {
            // The path is kept as is when it has no trailing separator or is a single character
            // such as "/". It is also kept when it has three characters with a colon second, such
            // as "C:\" or "C:/". Otherwise one separator is cut, so "a/b/" becomes "a/b".
            if (!EndsWithSeparator(path, separator) ||
                path.Length <= 1 ||
                path.Length == 3 && path[1] == ':')
            {
                return path;
            }

            return path.Substring(0, path.Length - 1);
        }

        public static bool EndsWithSeparator(string path, char separator)
        {
            if (path == null || path.Length == 0)
                return false;

            return path[path.Length - 1] == separator;
        }

        public static bool IsSamePath(string path1, string path2)
        {
            return IsSamePath(path1, path2, GetDirectorySeparatorChar(path1));
        }

        public static bool IsSamePath(
            string path1, string path2, char separator)
        {
            // One trailing separator on either side is ignored. Null and empty equal each other,
            // clean lengths must match, and when raw lengths differ the shorter string must be a
            // prefix of the longer. For "a/b" and "a/b/" both clean lengths are 3, path1 is the
            // clean one, and "a/b/".StartsWith("a/b") gives true.
            if (string.IsNullOrEmpty(path1))
                return string.IsNullOrEmpty(path2);

            if (string.IsNullOrEmpty(path2))
                return false;

            int path1Length = GetPathCleanLength(path1, separator);
            int path2Length = GetPathCleanLength(path2, separator);

            if (path1Length != path2Length)
                return false;

            if (path1.Length == path2.Length)
                return GetPathComparer().Equals(path1, path2);

            if (path1.Length == path1Length)
                return path2.StartsWith(path1, GetPathComparison());

            return path1.StartsWith(path2, GetPathComparison());
        }

        public static bool IsSameName(string name1, string name2)
        {
            return IsSameCleanPath(name1, name2);
        }

        public static bool IsSameCleanPath(
            string path1WithoutSlash, string path2WithoutSlash)
        {
            return GetPathComparer().Equals(
                path1WithoutSlash, path2WithoutSlash);
        }

        public static bool Contains(IList<string> paths, string path)
        {
            char separator = GetDirectorySeparatorChar(path);

            foreach (string currentPath in paths)
            {
                if (IsSamePath(path, currentPath, separator))
                    return true;
            }

            return false;
        }

        public static void AddNewPaths(
            IList<string> newPaths, IList<string> paths)
        {
            // Mutates paths in place. Because paths grows inside the loop, duplicates within
            // newPaths are dropped too, and a trailing separator alone does not make a path new.
            foreach (string newPath in newPaths)
            {
                if (Contains(paths, newPath))
                    continue;

                paths.Add(newPath);
            }
        }

        public static string GetParentPath(string path)
        {
            return GetParentPath(path, GetDirectorySeparatorChar(path));
        }

        /// <summary>
        /// The trailing separator is cut first, so "a/b/" yields "a" just like "a/b". "file" and
        /// "/" give empty, "/a" gives "/", "C:\a" gives "C:\" and "C:\" gives empty. The drive
        /// cases need a backslash separator, so "C:/a" gives "C:".
        /// </summary>
        public static string GetParentPath(string path, char separator)
        {
            path = RemoveLastSlash(path, separator);

            int lastSlashIndex = path.LastIndexOf(separator);

            if (lastSlashIndex == -1)
                return string.Empty;

            if (lastSlashIndex == 0)
                return path.Length == 1 ? string.Empty : separator.ToString();

            if (lastSlashIndex == 2 &&
                path[1] == ':' && separator == WindowsDirectorySeparatorChar)
            {
                if (path.Length == 3)
                    return string.Empty;

                return path.Substring(0, lastSlashIndex + 1);
            }

            return path.Substring(0, lastSlashIndex);
        }

        /// <summary>
        /// Splits in one pass, returning the parent and putting the last segment in item. Unlike
        /// the two-argument overload it keeps a trailing separator, so "a/b/" gives parent "a/b"
        /// and an empty item, while "C:\a" gives "C:\" and "a".
        /// </summary>
        public static string GetParentPath(string path, char separator, ref string item)
        {
            int lastSlashIndex = path.LastIndexOf(separator);

            if (lastSlashIndex == -1)
            {
                item = path;
                return string.Empty;
            }

            if (lastSlashIndex == 2 &&
               path[1] == ':' && separator == WindowsDirectorySeparatorChar)
            {
                if (path.Length == 3)
                {
                    item = path;
                    return string.Empty;
                }
                else
                {
                    item = path.Substring(lastSlashIndex + 1);
                    return path.Substring(0, lastSlashIndex + 1);
                }
            }

            // A lone separator is its own item with an empty parent, while "/a" gives parent "/"
            // and item "a".
            if (lastSlashIndex == 0)
            {
                if (path.Length == 1)
                {
                    item = path;
                    return string.Empty;
                }
                else
                {
                    item = path.Substring(lastSlashIndex + 1);
                    return separator.ToString();
                }                
            }

            item = path.Substring(lastSlashIndex + 1);
            return path.Substring(0, lastSlashIndex);
        }

        public static string GetRootFolderFromFileListOnDisk(IList fileNames)
        {
            if (fileNames == null || fileNames.Count == 0)
                return null;

            // The separator comes from the first entry; a non-string entry becomes null through
            // the as cast and so yields the platform default.
            return GetRootFolderFromFileListOnDisk(
                fileNames, GetDirectorySeparatorChar(fileNames[0] as string));
        }
        /// <summary>
        /// Returns null unless the common prefix is non-empty and contains a separator. A prefix
        /// that is neither an existing file nor directory is replaced by its parent, and off
        /// Windows a missing leading separator is added. A one-entry list gives that entry itself,
        /// so an existing single file comes back as the file path.
        /// </summary>
        public static string GetRootFolderFromFileListOnDisk(IList fileNames, char separator)
        {
            string dir = GetRootFolderFromFileList(fileNames, separator);
            if (dir == null || dir == String.Empty || dir.IndexOf(separator) < 0)
            {
                return null;
            }
            if (!File.Exists(dir) && !Directory.Exists(dir))
            {
                dir = GetParentPath(dir);
            }
            if (!PlatformIdentifier.IsWindows() &&
                !dir.StartsWith(separator.ToString()))
            {
                dir = separator + dir;
            }
            return dir;
        }

        public static string GetRootFolderFromFileList(IList fileNames)
        {
            if (fileNames == null || fileNames.Count == 0)
                return null;

            return GetRootFolderFromFileList(
                fileNames, GetDirectorySeparatorChar(fileNames[0] as string));
        }

        public static string GetRootFolderFromFileList(IList fileNames, char separator)
        {
            if (fileNames == null || fileNames.Count == 0)
                return null;

            if (fileNames.Count == 1)
            {
                return fileNames[0] as string;
            }

            int maxLevel = 0;
            int i = 0;
            List<string[]> listHier = GetListFromPaths(fileNames, separator, ref maxLevel);

            string theParent = string.Empty;

            // Walks level by level while every adjacent pair of split paths agrees on that
            // segment, appending it to theParent, and stops at the first mismatch or when any path
            // runs out. For "/a/b/x.txt" and "/a/b/y.txt" the segments are "/", "a", "b" and then
            // "x.txt" versus "y.txt", so theParent grows "/", "/a", "/a/b" before going through
            // FixWindowsRootVolumePath.Fix.
            while (i < maxLevel)
            {
                for (int j = 0; j < listHier.Count - 1; j++)
                {
                    string[] arr1 = listHier[j];
                    string[] arr2 = listHier[j + 1];

                    if (i >= arr1.Length || i >= arr2.Length)
                    {
                        return FixWindowsRootVolumePath.Fix(theParent);
                    }

                    if (IsSameCleanPath(arr1[i], arr2[i]) == false)
                    {
                        return FixWindowsRootVolumePath.Fix(theParent);
                    }
                }

                // No separator is added after a segment that already ends in one, such as the "/"
                // root, which avoids "//a".
                if (theParent != string.Empty && theParent[theParent.Length - 1] != separator)
                {
                    theParent += separator;
                }

                theParent += listHier[0][i];
                i++;
            }

            return FixWindowsRootVolumePath.Fix(theParent);
        }
        
        /// <summary>
        /// Splits every path into segments and raises maxLevel to the longest segment count, so
        /// callers start it at 0.
        /// </summary>
        static List<string[]> GetListFromPaths(
            IList paths, char dirSepChar, ref int maxLevel)
        {
            List<string[]> listFiles = new List<string[]>();

            foreach (string path in paths)
            {
                string aux = path;

                if (dirSepChar == UnixDirectorySeparatorChar)
                    aux = UnixRootDirectory + path; //add so that split doesn't get removed
                
                string[] folders = aux.Split(dirSepChar);

                if (dirSepChar == UnixDirectorySeparatorChar)
                    folders[0] = UnixDirectorySeparatorChar.ToString(); //replace with root again (for windows->git export)

                if (folders.Length > maxLevel)
                    maxLevel = folders.Length;

                listFiles.Add(folders);
            }

            return listFiles;
        }

        /// <summary>
        /// Strict ancestor test, so a path is never its own parent, and an empty parent is the
        /// parent of any non-empty path. Without a trailing separator on parent, path must continue
        /// with a separator plus at least one more character. So "a/b" is a parent of "a/b/c" but
        /// not of "a/bc" or "a/b/". The separator comes from path.
        /// </summary>
        public static bool IsParentOf(string parent, string path)
        {
            if (string.IsNullOrEmpty(parent))
                return !string.IsNullOrEmpty(path);

            if (string.IsNullOrEmpty(path) || path.Length <= parent.Length)
                return false;

            char separator = GetDirectorySeparatorChar(path);

            if (parent[parent.Length - 1] == separator)
                return path.StartsWith(parent, GetPathComparison());

            if (parent.Length + 1 >= path.Length) //+1 is for the separator
                return false;

            if (path[parent.Length] != separator)
                return false;

            return path.StartsWith(parent, GetPathComparison());
        }

        /// <summary>
        ///  Checks if "path" is "basePath" or is a child of "basePath".
        /// </summary>
        public static bool IsContainedOn(string path, string basePath)
        {
            if (string.IsNullOrEmpty(path))
                return string.IsNullOrEmpty(basePath);

            if (string.IsNullOrEmpty(basePath))
                return true;

            char separator = GetDirectorySeparatorChar(path);

            // With a trailing separator on basePath, the same path without it also counts:
            // basePath "a/b/" contains "a/b" because the lengths differ by one and basePath starts
            // with path.
            if (basePath[basePath.Length - 1] == separator)
            {
                // path must start with "basePath". 
                // If both lengths are equal, we should return true.

                if (path.Length + 1 == basePath.Length)
                    return basePath.StartsWith(path, GetPathComparison());

                if (path.Length < basePath.Length)
                    return false;

                return path.StartsWith(basePath, GetPathComparison());
            }

            // Without a trailing separator, path must equal basePath or continue with a separator
            // right after it, so "a/b" contains "a/b" and "a/b/c" but not "a/bc". An empty
            // basePath contains everything, and an empty path is contained only in an empty base.
            if (path.Length < basePath.Length)
                return false;

            if (!path.StartsWith(basePath, GetPathComparison()))
                return false;

            if (path.Length == basePath.Length)
                return true;

            return path[basePath.Length] == separator;
        }

        public static string GetPathWithSlash(string path)
        {
            char separator = GetDirectorySeparatorChar(path);
            return GetPathWithSlash(path, separator);
        }

        /// <summary>
        /// Appends the separator unless it is already last; a null path becomes just the separator,
        /// since concatenation treats null as empty.
        /// </summary>
        public static string GetPathWithSlash(string path, char separator)
        {
            string result = path;

            if (!EndsWithSeparator(path, separator))
            {
                result += separator;
            }

            return result;
        }

        /// <summary>
        /// Backslash wins when both appear, so "a/b\c" gives a backslash; null or a path with no
        /// separator gives the platform separator.
        /// </summary>
        public static char GetDirectorySeparatorChar(string path)
        {
            if (path == null)
                return Path.DirectorySeparatorChar;

            if (path.IndexOf(WindowsDirectorySeparatorChar) >= 0)
                return WindowsDirectorySeparatorChar;

            if (path.IndexOf(UnixDirectorySeparatorChar) >= 0)
                return UnixDirectorySeparatorChar;

            // defaults to Path.DirectorySeparatorChar
            return Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Puts each non-empty path under every workspace whose ClientPath contains it, so a path
        /// inside nested workspaces lands in several lists. Workspaces with no matching path get no
        /// entry, null workspaces are skipped, and a null argument returns an empty dictionary.
        /// </summary>
        public static Dictionary<WorkspaceInfo, List<string>> 
            GroupByWorkspaceInfo(IList paths, WorkspaceInfo[] wkInfos)
        {
            Dictionary<WorkspaceInfo, List<string>> result =
                new Dictionary<WorkspaceInfo, List<string>>();

            if (paths == null || wkInfos == null)
                return result;

            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (wkInfo == null)
                    continue;

                foreach (string path in paths)
                {
                    if (path == null || path == string.Empty)
                        continue;

                    if (!IsContainedOn(path, wkInfo.ClientPath))
                        continue;

                    List<string> paths2;

                    if (!result.TryGetValue(wkInfo, out paths2))
                    {
                        paths2 = new List<string>();
                        result.Add(wkInfo, paths2);
                    }

                    paths2.Add(path);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses ordinal ignore-case on Windows, the FastPathComparer ignore-case variant on a
        /// case-insensitive Mac, and FastPathComparer.Fast when case matters.
        /// </summary>
        public static IEqualityComparer<string> GetPathComparer()
        {
            if (PathHelper.IsCaseInsensitiveFs())
            {
                if (PlatformIdentifier.IsWindows())
                    return StringComparer.OrdinalIgnoreCase;
                else
                    return FastPathComparer.FastIgnoreCase;
            }
            else
                return FastPathComparer.Fast;
        }

        public static IComparer<string> GetPathMatchSorter()
        {
            if (PathHelper.IsCaseInsensitiveFs())
            {
                if (PlatformIdentifier.IsWindows())
                    return StringComparer.OrdinalIgnoreCase;
                else
                    return StringComparer.InvariantCultureIgnoreCase;
            }
            else
                return StringComparer.InvariantCulture;
        }

        public static StringComparer GetPathSorter()
        {
            if (PathHelper.IsCaseInsensitiveFs())
            {
                return StringComparer.InvariantCultureIgnoreCase;
            }
            else
            {
                return StringComparer.InvariantCulture;
            }
        }

        public static StringComparison GetPathComparison()
        {
            if (PathHelper.IsCaseInsensitiveFs())
            {
                if (PlatformIdentifier.IsWindows())
                    return StringComparison.OrdinalIgnoreCase;
                else
                    return StringComparison.InvariantCultureIgnoreCase;
            }
            else
                return StringComparison.InvariantCulture;
        }

        public static bool IsWindowsRootVolume(string path)
        {
            // True for two or three characters that start with a letter and a colon, such as "C:"
            // or "C:\"; any third character is accepted, so "C:x" also passes.
            return path.Length < 4 && path.Length > 1 && path[1] == ':' && Char.IsLetter(path, 0);
        }

        public static string GetVolumeId(string path)
        {
            // Returns the drive prefix or empty: "c" gives "c:" and "C:\foo" gives "C:", while
            // "ab" and "1:" give empty. char.IsLetter also accepts non-ASCII letters.
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            if (!char.IsLetter(path[0]))
                return string.Empty;

            if (path.Length == 1)
                return path + ":";

            if (path.Length >= 2 && path[1] == ':')
                return path.Substring(0, 2);

            return string.Empty;
        }

        public static string GetExtensionCmPath(string path)
        {
            // Always takes the name after the last "/" first, so "src/a.b/file" gives an empty
            // extension where GetExtension on the whole string would give ".b/file".
            int iStartName = path.LastIndexOf("/") + 1;
            string name = path.Substring(iStartName);
            return GetExtension(name);
        }

        public static string GetExtension(string path)
        {
            // Includes the dot and looks only at the last one: "x.tar.gz" gives ".gz",
            // ".gitignore" gives ".gitignore", and a name with no dot gives empty.
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            int startExtension = path.LastIndexOf(".");
            if (startExtension == -1)
                return string.Empty;

            return path.Substring(startExtension);
        }

        public static string[] FilterPathsForRecursiveOperation(string[] paths)
        {
            // Keeps, in input order, each path with no ancestor in the same array, so ["a", "a/b",
            // "c"] becomes ["a", "c"]. Equal entries are not ancestors of each other and both
            // stay. An empty entry is the ancestor of every non-empty path, so it leaves only
            // itself.
            List<string> result = new List<string>();

            foreach (string path in paths)
            {
                bool isContained = false;

                foreach (string candidate in paths)
                {
                    if (!IsParentOf(candidate, path))
                        continue;

                    isContained = true;
                    break;
                }

                if (!isContained)
                    result.Add(path);
            }

            return result.ToArray();
        }

        public static string GetRelativePath(string root, string fullPath)
        {
            // An identical root gives "/" whatever the separator, and a path outside root gives
            // empty. Otherwise the tail keeps a leading separator only when root lacks a trailing
            // one: root "/a" with "/a/b/c" gives "/b/c", while root "/a/" gives "b/c".
            if (IsSamePath(root, fullPath))
                return UnixDirectorySeparatorChar.ToString();

            if (!IsParentOf(root, fullPath))
                return string.Empty;

            return fullPath.Substring(root.Length);
        }

        /*
         * This method is used for finding system files which may differ by folder hierarchy
         * e.g. candidate paths:
         * A) bla/bla/bla/m.props
         * B) bla/m.props
         * C) m.props
         * for path
         *   "m.props" it would return A,B,C
         *   "/m.props" would return A,B,C
         */
        public static bool DoPathTailsMatch(string candidate, string path)
        {
            // Empty segments are dropped and each string infers its own separator, so leading,
            // trailing or doubled separators and mixed styles do not matter. Segments are compared
            // from the end backwards.
            string[] candidateFolders = candidate.Split(new char[] { PathHelper.GetDirectorySeparatorChar(candidate) },
                StringSplitOptions.RemoveEmptyEntries);

            string[] pathFolders = path.Split(new char[] { PathHelper.GetDirectorySeparatorChar(path) },
                StringSplitOptions.RemoveEmptyEntries);

            if (pathFolders.Length < 1)
                return false;

            if (candidateFolders.Length < pathFolders.Length)
                return false;

            var comparer = GetPathComparer();
            for (int i = 0; i < pathFolders.Length; i++)
            {
                if (!comparer.Equals(candidateFolders[candidateFolders.Length - i - 1], pathFolders[pathFolders.Length - i - 1]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoPathsMatch(string pathA, string pathB)
        {
            // Requires the same segment count and each segment equal under the case rule, with
            // empty segments dropped, so "/a/b/" matches "a\b".
            string[] foldersA = pathA.Split(new char[] { PathHelper.GetDirectorySeparatorChar(pathA) },
                StringSplitOptions.RemoveEmptyEntries);

            string[] foldersB = pathB.Split(new char[] { PathHelper.GetDirectorySeparatorChar(pathB) },
                StringSplitOptions.RemoveEmptyEntries);

            if (foldersA.Length != foldersB.Length)
                return false;

            var comparer = GetPathComparer();

            for (int i = 0; i < foldersB.Length; i++)
            {
                if (!comparer.Equals(foldersA[i], foldersB[i]))
                {
                    return false;
                }
            }

            return true;
        }

        static bool IsMacCaseSensitiveFs()
        {
            // Without client configuration, a Mac is treated as case-insensitive.
            if (!ClientConfig.IsConfigured())
                return false;

            return ClientConfig.Get().GetClientConfigData().GetCaseSensitiveFsOnMac();
        }

        static int GetPathCleanLength(string path, char separator)
        {
            return path[path.Length - 1] == separator ? path.Length - 1 : path.Length;
        }

        const char WindowsDirectorySeparatorChar = '\\';
        const char UnixDirectorySeparatorChar = '/';
        /// <summary>
        /// Temporary first segment used by GetListFromPaths, always replaced by "/" before the
        /// segments are used.
        /// </summary>
        const string UnixRootDirectory = "INITIAL";

        static bool mIsCaseInsensitiveFs = true;
        static bool mIsCaseInsensitiveFsInitialized = false;
    }
}
