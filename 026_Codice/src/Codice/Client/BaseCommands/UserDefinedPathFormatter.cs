/*
 * Picks how to print a repository item path: the cm path itself when repository paths are asked
 * for, when there is no workspace, or when the given repository is not the workspace root's;
 * otherwise a path under the workspace's ClientPath if absolute paths are asked for, or else one
 * relative to the workspace, both using the platform directory separator.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;


namespace Codice.Client.BaseCommands
{
    internal static class UserDefinedPathFormatter
    {
        internal static string GetPath(
            RepositoryInfo specifiedRepInfo, RepositoryInfo wkRootRepInfo,
            WorkspaceInfo wkInfo, string cmPath,
            bool bHasToPrintRepositoryPaths, bool bHasToPrintAbsolutePaths)
        {
            if (bHasToPrintRepositoryPaths)
                return cmPath;

            if (wkInfo == null)
                return cmPath;

            if (wkRootRepInfo != specifiedRepInfo)
                return cmPath;

            if (bHasToPrintAbsolutePaths)
                return WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);

            return WorkspacePath.GetWorkspaceRelativePathFromCmPath(
                cmPath, Path.DirectorySeparatorChar);
        }
    }
}
