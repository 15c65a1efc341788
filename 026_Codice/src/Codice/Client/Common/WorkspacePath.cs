/*
 * Converts between local workspace paths, which may use either separator, CM paths, which use "/"
 * and start with "/", and paths relative to a mount point. The separator is usually inferred from
 * the path itself: any "/" marks a server-style path, and otherwise "\" is assumed. Several
 * helpers add or strip trailing separators while leaving roots such as "/" and "C:\" intact.
 * Containment tests go through PathHelper, and a path outside its workspace throws CmException
 * with "ITEMPATH_NOT_IN_WK".
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.Client.Common
{
    public static class WorkspacePath
    {
        internal const string PATH_SEPARATOR = "/";

        /// <summary>
        /// Gets CM Path format.
        /// </summary>
        public static string ToCMFormat(string path)
        {
            // Backslashes become slashes and a leading slash is ensured. For example, "dir\a.txt"
            // becomes "/dir/a.txt", and "" becomes "/".
            string result = path.Replace('\\', '/');
            // add initial / if it doesn't exist:
            if (result.Length > 0)
            {
                if (!(result[0] == '/'))
                    result = "/" + result;
            }
            else
                result = "/";

            return result;
        }

        /// <summary>
        /// Removes the workspace prefix and converts the rest. For example, workspace "C:\wk" with
        /// path "C:\wk\src\a.cs" leaves "\src\a.cs", which becomes "/src/a.cs".
        /// </summary>
        public static string ClientToCM(
            string path, string wksPath)
        {
            if (!PathHelper.IsContainedOn(path, wksPath))
                throw new CmException("ITEMPATH_NOT_IN_WK", path);

            return ToCMFormat(path.Substring(wksPath.Length));
        }

        /// <summary>
        /// A null, empty or root mount returns cmPath unchanged, and so does a path outside the
        /// mount. Mount "/lib" with "/lib/x.cs" gives "/x.cs", and "/lib" itself gives "/".
        /// </summary>
        public static string ExtractRepositoryMountPath(
            string cmMountPath, string cmPath)
        {
            if (cmMountPath == null ||
                cmMountPath == string.Empty ||
                cmMountPath == PATH_SEPARATOR)
                return cmPath;

            return InCmPath(cmPath, cmMountPath) ? 
                ToCMFormat(cmPath.Substring(cmMountPath.Length)) : 
                cmPath;
        }

        /// <summary>
        /// Collapsing "//" handles a mount that ends with "/": "/lib/" plus "/x" becomes "/lib//x"
        /// and then "/lib/x". A root sub path returns the mount as it is.
        /// </summary>
        public static string ComposeMountPath(
            string cmMountPath, string cmSubPath)
        {
            if (cmMountPath == null ||
                cmMountPath == string.Empty ||
                cmMountPath == PATH_SEPARATOR)
               return cmSubPath;

            if (cmSubPath == PATH_SEPARATOR)
                return cmMountPath;

            return (cmMountPath + cmSubPath).Replace("//", PATH_SEPARATOR);
        }

        /// <summary>
        /// A root base path contains every CM path, so the PathHelper check is skipped in that
        /// case.
        /// </summary>
        public static bool InCmPath(string cmpath, string cmbasePath)
        {
            if (cmbasePath == PATH_SEPARATOR.ToString())
                return true;

            return PathHelper.IsContainedOn(cmpath, cmbasePath);
        }

        /// <summary>
        /// Returns the last segment, not the parent. "/a/b/" and "/a/b" both give "b", while "" and
        /// "/" are returned unchanged.
        /// </summary>
        public static string GetDirectoryName(string cmPath)
        {
            if (cmPath == string.Empty)
                return cmPath;

            if (cmPath == PATH_SEPARATOR)
                return cmPath;

            string clearPath = cmPath;
            char lastChar = cmPath[cmPath.Length - 1];
            if (lastChar == '/')
            {
                clearPath = cmPath.Substring(0, cmPath.Length - 1);
            }

            int lastIdx = clearPath.LastIndexOf('/');
            return clearPath.Substring(lastIdx + 1, clearPath.Length - lastIdx - 1);
        }

        public static string GetParentDirectory(string cmPath)
        {
            return GetParentDirectory(cmPath, '/');
        }

        public static string GetParentDirectory(
            string path, char directorySeparator)
        {
            return WorkspaceRevisionPath.GetParentDirectory(path, directorySeparator);
        }

        public static string GetName(
            string cmBasePath, string cmPath)
        {
            return GetName(cmBasePath, cmPath, '/');
        }

        /// <summary>
        /// "/a/b.txt" gives "b.txt". A path with no slash or ending in a slash gives an empty
        /// string.
        /// </summary>
        public static string GetItemName(string cmPath)
        {
            int index = cmPath.LastIndexOf('/');

            if (index == -1 || index + 1 == cmPath.Length)
                return string.Empty;

            return cmPath.Substring(index + 1);
        }

        public static string GetName(
            string parentPath, string fullPath, char directorySeparator)
        {
            return WorkspaceRevisionPath.GetName(parentPath, fullPath, directorySeparator);
        }

        public static string GetCleanWorkspacePath(string path)
        {
            string separator = GetDirectorySeparator(path).ToString();
            return GetCleanWorkspacePath(path, separator);
        }

        /// <summary>
        /// Removes at most one trailing separator but keeps roots. "C:\" (length 3) and "/" stay as
        /// they are, while "C:\wk\" becomes "C:\wk" and "/wk/" becomes "/wk".
        /// </summary>
        public static string GetCleanWorkspacePath(string path, string separator)
        {
            bool isWindowsSeparator = separator == "\\";

            bool isServerHasMorePartsOrIsNotRoot = isWindowsSeparator && path.Length > 3;

            bool workspaceOrServerIsNotRoot = !isWindowsSeparator && path != separator;

            // just workspace and server paths can have a trailing separator (at least
            // according to CLI) so we need to clear it.
            if ((workspaceOrServerIsNotRoot || isServerHasMorePartsOrIsNotRoot) &&
                PathHelper.EndsWithSeparator(path, separator[0]))
            {
                return path.Substring(0, path.Length - 1);
            }

            return path;
        }

        public static string GetWorkspaceItemDirectory(
            string itemPath, string workspaceClientPath)
        {
            string itemName;
            return GetWorkspaceItemDirectory(itemPath, workspaceClientPath, out itemName);
        }

        /// <summary>
        /// Splits a path into its directory and item name. "C:\wk\a.txt" gives "C:\wk" and "a.txt",
        /// but "C:\a.txt" (separator at index 2) gives "C:\", so the drive root keeps its
        /// separator. Likewise "/a.txt" gives "/". The workspace path itself gives an empty name,
        /// while an empty or separator-less path gives null for both results.
        /// </summary>
        public static string GetWorkspaceItemDirectory(
            string itemPath, string workspaceClientPath, out string itemName)
        {
            itemPath = GetCleanWorkspacePath(itemPath);

            bool bIsItemPathEqualsToWorkspace =
                PathHelper.IsSamePath(itemPath, workspaceClientPath);

            if (bIsItemPathEqualsToWorkspace)
            {
                itemName = string.Empty;
                return itemPath;
            }

            if (itemPath.Length == 0)
            {
                itemName = null;
                return null;
            }

            char separator = GetDirectorySeparator(itemPath);

            int lastSeparatorIndex = itemPath.LastIndexOf(separator);

            if (lastSeparatorIndex < 0)
            {
                itemName = null;
                return null;
            }

            bool bIsWINSeparator = separator == '\\';

            bool bIsServerHasMorePartsOrIsNotRoot = bIsWINSeparator &&
                lastSeparatorIndex > 2;

            bool bIsWkspOrServerRootNotRoot = !bIsWINSeparator &&
                lastSeparatorIndex != 0;

            int directoryLenght = bIsWkspOrServerRootNotRoot || bIsServerHasMorePartsOrIsNotRoot ?
                lastSeparatorIndex :
                lastSeparatorIndex + 1;

            string directory = itemPath.Substring(0, directoryLenght);
            itemName = itemPath.Substring(
                lastSeparatorIndex + 1);

            return directory;
        }

        public static string CmPathFromWorkspacePath(
            string localWkPath, string workspacePath)
        {
            return ClientToCM(localWkPath, workspacePath);
        }

        /// <summary>
        /// When path1 is the root, no extra slash is inserted, so "/" and "a" give "/a" rather than
        /// "//a".
        /// </summary>
        public static string CombineCmPath(
            string path1, string path2)
        {
            if (path1 != PATH_SEPARATOR)
                return path1 + '/' + path2;
            else
                return path1 + path2;
        }

        /// <summary>
        /// Any forward slash wins, so a mixed path such as "C:/wk\a" is treated as using "/".
        /// </summary>
        public static char GetDirectorySeparator(string path)
        {
            if (path.IndexOf('/') > -1)
                return '/';
            else
                return '\\';
        }

        public static bool IsServerPath(string path)
        {
            return GetDirectorySeparator(path) == '/';
        }

        public static string ConcatWorkspacePath(string dir, string name)
        {
            char dirSep = GetDirectorySeparator(dir);
            return ConcatWorkspacePath(dir, name, dirSep);
        }

        /// <summary>
        /// dir must be non-empty because its last character is indexed. A separator is added only
        /// when dir does not already end with one.
        /// </summary>
        public static string ConcatWorkspacePath(
            string dir, string name, char dirSep)
        {
            if (dir[dir.Length - 1] == dirSep)
                return dir + name;
            else
                return dir + dirSep + name;
        }

        /// <summary>
        /// Null or empty gives null, and the root gives ".". Otherwise, "/src/a.cs" with '\' gives
        /// "src\a.cs", with the leading separator removed.
        /// </summary>
        public static string GetWorkspaceRelativePathFromCmPath(
            string cmpath, char dirSep)
        {
            if (cmpath == null || cmpath == string.Empty)
                return null;

            if (cmpath == WorkspacePath.PATH_SEPARATOR)
                return ".";

            string relativeClientPath;
            if (dirSep == '/')
                relativeClientPath = cmpath;
            else
                relativeClientPath = cmpath.Replace('/', dirSep);

            if (relativeClientPath[0] == dirSep)
                relativeClientPath = relativeClientPath.Substring(1);

            return relativeClientPath;
        }

        /// <summary>
        /// Workspace "C:\wk" with "/src" and '\' gives "C:\wk\src". A root CM path returns the
        /// workspace path itself.
        /// </summary>
        public static string GetWorkspacePathFromCmPath(
            string wkpath, string cmpath, char dirSep)
        {
            if (string.IsNullOrEmpty(wkpath))
                return null;

            string relativeClientPath = GetWorkspaceRelativePathFromCmPath(
                cmpath, dirSep);

            if (relativeClientPath == null)
                return null;

            if (relativeClientPath == ".")
                return wkpath;

            return ConcatWorkspacePath(wkpath, relativeClientPath, dirSep);
        }

        public static string GetWorkspaceRelativePathFromCurrentLocation(string path)
        {
            string currentDir = CurrentDirectory.Get();
            return RelativePathMaker.MakeRelative(
                currentDir, path, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Rebases wkRevPath from the source workspace onto the destination. With src "C:\old", dst
        /// "D:\new" and "C:\old\src\a.cs", the directory "C:\old\src" becomes "src", then
        /// "D:\new\src", and the result is "D:\new\src\a.cs". An item at the workspace root gives
        /// an empty directory, which joins as "D:\new\" before the name is added.
        /// </summary>
        public static string MoveWorkspacePath(
            string srcWkPath, string dstWkPath, string wkRevPath)
        {
            if (dstWkPath == null || dstWkPath == string.Empty)
                return wkRevPath;

            char srcDirSep = GetDirectorySeparator(srcWkPath);
            char dstDirSep = GetDirectorySeparator(dstWkPath);

            string directory = Path.GetDirectoryName(wkRevPath);
            string itemName = Path.GetFileName(wkRevPath);

            if (srcDirSep != dstDirSep)
            {
                directory = directory.Replace(srcDirSep, dstDirSep);
            }

            directory = directory.Substring(srcWkPath.Length);
            if (directory.Length > 0 && directory[0] == dstDirSep)
                directory = directory.Substring(1);

            directory = ConcatWorkspacePath(dstWkPath, directory, dstDirSep);

            return ConcatWorkspacePath(directory, itemName);
        }

        /// <summary>
        /// The same path gives ".". The workspace path gets a trailing separator so the remainder
        /// starts without one. For example, "C:\wk" with "C:\wk\src\a.cs" gives "src\a.cs".
        /// </summary>
        public static string GetWorkspaceRelativePath(string wkPath, string path)
        {
            if (PathHelper.IsSamePath(wkPath, path))
                return ".";

            char dirSep = GetDirectorySeparator(path);

            if (wkPath[wkPath.Length - 1] != dirSep)
            {
                wkPath = wkPath + dirSep;
            }

            if (!PathHelper.IsContainedOn(path, wkPath))
            {
                throw new CmException("ITEMPATH_NOT_IN_WK", path);
            }

            return path.Substring(wkPath.Length);
        }
    }
}
