/*
 * Turns a batch of merge differences for one mount into workspace tree nodes, one per difference
 * and in the same order, resolving each difference's path to a workspace path. An added item whose
 * target path is already in use gets a free path instead, and the rename is recorded in
 * PathsInUse. The group finder and path checker remember paths seen earlier in the batch. Both are
 * cleared at the start and end of each Adapt call.
 */
using System.Collections.Generic;

using Codice.Client.Common.WkTree;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal class DiffsToApplyAdapter
    {
        internal DiffsToApplyAdapter(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            WorkspaceNodeFinder finder,
            ConflictPath.ICheckPathInUse pathInUseChecker)
        {
            mMount = mount;

            // The path resolver is built over the group finder rather than the plain finder, so
            // paths registered during Adapt are visible to it.
            mGroupFinder = new GroupNodeFinder(finder);
            mPathResolver = MergePathResolverBuilder.BuildPathResolver(
                mount, mGroupFinder);
            mAppPath = new OperationsApplierPath(
                wkInfo,
                mPathResolver);

            mGroupPathInUseChecker = new GroupUsedPathChecker(pathInUseChecker);
        }

        /// <summary>
        /// Each call replaces WkNodes and PathsInUse.
        /// </summary>
        internal void Adapt(
            List<Difference> diffs,
            bool bUpdateDifferencePath)
        {
            mWkNodes = new List<WorkspaceTreeNode>(diffs.Count);

            mGroupFinder.Invalidate();
            mGroupPathInUseChecker.Invalidate();

            List<PathsInUse.Path> pathsInUse = new List<PathsInUse.Path>();

            foreach (Difference diff in diffs)
            {
                string differencePath = mPathResolver.GetDifferencePath(diff);

                string wkPath = mAppPath.GetWorkspacePath(differencePath);

                if (diff.Status == Difference.DiffNodeStatus.Added)
                {
                    string fixedWkPath = TryFixUsedPath(
                        wkPath, diff.ItemId, pathsInUse);

                    // Only the last path segment changes. For example, differencePath "/dir/a.txt"
                    // with workspace file name "a.txt" (5 characters) keeps "/dir/" and appends
                    // the new workspace file name.
                    if (fixedWkPath != wkPath)
                    {
                        differencePath = differencePath.Substring(
                            0, differencePath.Length - System.IO.Path.GetFileName(wkPath).Length)
                            + System.IO.Path.GetFileName(fixedWkPath);
                    }

                    wkPath = fixedWkPath;

                    // Marks the chosen path as used, so a later added difference aimed at the same
                    // path in this batch gets another one.
                    mGroupPathInUseChecker.AddUsedPath(wkPath);
                }

                mWkNodes.Add(WorkspaceNodeBuilder.CreateStandardNode(
                    mMount.RepSpec,
                    diff.RevInfo,
                    null, //linkedRevInfo
                    wkPath,
                    diff.ItemFSProtection));

                // Registers this item's difference path with the group finder, so differences
                // later in the list can resolve against it.
                mGroupFinder.AddItemPath(diff.ItemId, differencePath);

                if (!bUpdateDifferencePath)
                    continue;

                diff.SetPath(differencePath);
            }

            mPathsInUse = pathsInUse;

            // Cleared again so that accumulated paths do not outlive this call.
            mGroupFinder.Invalidate();
            mGroupPathInUseChecker.Invalidate();
        }

        /// <summary>
        /// Returns path unchanged when it is free. Otherwise it returns the free path from
        /// ConflictPath.GetNotUsedPath and records itemId with the original and new paths.
        /// </summary>
        string TryFixUsedPath(
            string path, object itemId,
            IList<PathsInUse.Path> pathsInUse)
        {
            string availablePath = ConflictPath.GetNotUsedPath(
                path, mGroupPathInUseChecker);

            if (availablePath != path)
            {
                pathsInUse.Add(new PathsInUse.Path(
                    itemId, path, availablePath));
            }

            return availablePath;
        }

        internal List<WorkspaceTreeNode> WkNodes { get { return mWkNodes; } }
        internal List<PathsInUse.Path> PathsInUse { get { return mPathsInUse; } }

        MountPointWithPath mMount;
        MergePathResolver mPathResolver;
        OperationsApplierPath mAppPath;
        GroupNodeFinder mGroupFinder;
        GroupUsedPathChecker mGroupPathInUseChecker;
        List<WorkspaceTreeNode> mWkNodes;
        List<PathsInUse.Path> mPathsInUse;
    }
}
