/*
 * Converts merge differences into workspace file-system paths and back into repository paths. Each
 * getter takes the repository path from the optional MergePathResolver when one is given, or
 * straight from the diff otherwise, then maps it under the workspace client path using the
 * platform directory separator. The ToUndo variants do the same with the resolver's undo paths.
 * Null or empty paths pass through unchanged in both directions.
 */
using System.IO;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public class OperationsApplierPath
    {
        public OperationsApplierPath(
            WorkspaceInfo wkInfo, MergePathResolver pathResolver)
        {
            mWkInfo = wkInfo;
            mPathResolver = pathResolver;
        }

        /// <summary>
        /// With no resolver the diff's own Path is used as-is before conversion.
        /// </summary>
        public string GetDiffWkPath(Difference diff)
        {
            string path = mPathResolver == null ? diff.Path
                : mPathResolver.GetDifferencePath(diff);

            return GetWorkspacePath(path);
        }

        public string GetMoveSrcWkPath(DiffMoved diff)
        {
            string path = mPathResolver == null ? diff.SrcPath
                : mPathResolver.GetMovedSrcPath(diff);

            return GetWorkspacePath(path);
        }

        public string GetMoveDstWkPath(DiffMoved diff)
        {
            string path = mPathResolver == null ? diff.DstPath
                : mPathResolver.GetMovedDstPath(diff);

            return GetWorkspacePath(path);
        }

        /// <summary>
        /// Inverse of GetWorkspacePath: maps a local path back to a repository path using the
        /// workspace client path.
        /// </summary>
        internal string GetCmPath(string wkPath)
        {
            if (string.IsNullOrEmpty(wkPath))
                return wkPath;

            return Client.Common.WorkspacePath.ClientToCM(
                wkPath, mWkInfo.ClientPath);
        }

        internal string GetDiffWkPathToUndo(Difference diff)
        {
            string path = mPathResolver == null ? diff.Path
                : mPathResolver.GetDifferencePathToUndo(diff);

            return GetWorkspacePath(path);
        }

        internal string GetMoveSrcWkPathToUndo(DiffMoved diff)
        {
            string path = mPathResolver == null ? diff.SrcPath
                : mPathResolver.GetMovedSrcPathToUndo(diff);

            return GetWorkspacePath(path);
        }

        internal string GetMoveDstWkPathToUndo(DiffMoved diff)
        {
            string path = mPathResolver == null ? diff.DstPath
                : mPathResolver.GetMovedDstPathToUndo(diff);

            return GetWorkspacePath(path);
        }

        /// <summary>
        /// Shared by every getter. Null or empty input is returned unchanged instead of being
        /// converted.
        /// </summary>
        internal string GetWorkspacePath(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            return Client.Common.WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath,
                Path.DirectorySeparatorChar);
        }

        WorkspaceInfo mWkInfo;
        Codice.CM.Common.Merge.MergePathResolver mPathResolver;
    }
}
