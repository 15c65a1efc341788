/*
 * Turns diffs into local workspace paths. For each diff it checks the diff's mount against the
 * workspace tree and looks the mount up again by id when its path no longer fits. It then builds a
 * MergePathResolver over a WorkspaceNodeFinder for that mount, asks it for the difference's
 * repository path, and maps that path under the workspace's client path with the platform's
 * separator. Both entry points invalidate the tree handler's item finder for the workspace in a
 * finally block, whether or not resolution succeeds.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class CalculateItemWorkspacePath
    {
        internal static List<string> FromClientDiffInfos(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs)
        {
            IWorkspaceTreeHandler wkTreeHandler = 
                CmConnection.Get().GetWorkspaceTreeHandler();

            // Resolvers are reused for diffs on an equal mount, so many diffs on one mount build a
            // single resolver.
            Dictionary<MountPointWithPath, MergePathResolver> 
                cachedMountResolver = new Dictionary<MountPointWithPath, MergePathResolver>();

            // Paths are added in diff order, so index i of the result matches diffs[i].
            List<string> paths = new List<string>(diffs.Count);
            try
            {
                foreach (ClientDiffInfo diff in diffs)
                {
                    MountPointWithPath validMountWithPath = GetValidMountPath(
                        wkInfo, diff.DiffWithMount.Mount, wkTreeHandler);

                    MergePathResolver resolver = null;
                    if (!cachedMountResolver.TryGetValue(validMountWithPath, out resolver))
                    {
                        resolver = BuildMergePathResolver(wkInfo, validMountWithPath, wkTreeHandler);

                        cachedMountResolver.Add(validMountWithPath, resolver);
                    }

                    paths.Add(CalculateWorkspacePath(wkInfo, diff.DiffWithMount.Difference, resolver));
                }

                return paths;
            }
            finally
            {
                wkTreeHandler.InvalidateItemFinder(wkInfo);
            }
        }

        public static string FromDifference(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            Difference difference)
        {
            IWorkspaceTreeHandler wkTreeHandler = 
                CmConnection.Get().GetWorkspaceTreeHandler();
            try
            {
                // The validated mount is used from here on, and it may be a fresh one looked up by
                // id.
                mount = GetValidMountPath(wkInfo, mount, wkTreeHandler);

                MergePathResolver resolver = 
                    BuildMergePathResolver(wkInfo, mount, wkTreeHandler);

                return CalculateWorkspacePath(
                    wkInfo, difference, resolver);
            }
            finally
            {
                wkTreeHandler.InvalidateItemFinder(wkInfo);
            }
        }

        static string CalculateWorkspacePath(
            WorkspaceInfo wkInfo,
            Difference difference,
            MergePathResolver resolver)
        {
            string cmPath = resolver.GetDifferencePath(difference);
            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);
        }

        static MountPointWithPath GetValidMountPath(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            if (IsValidMountPath(wkInfo, mount, wkTreeHandler))
                return mount;

            // Looks the mount up by its id; the named argument asks the handler to fail rather
            // than return nothing when that id is gone.
            return wkTreeHandler.GetMountPointFromId(wkInfo, mount.Id, bFailIfDoesntExist: true);
        }

        static bool IsValidMountPath(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            // The root mount needs no check against the tree.
            if (mount.IsRoot)
                return true;

            // The mount is valid when its path still resolves, under its parent, to the mount's
            // own item id.
            return wkTreeHandler.IsValidCmPathForItem(
                wkInfo, mount.Id.Parent, mount.MountPath, mount.Id.Id);
        }

        static MergePathResolver BuildMergePathResolver(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            return MergePathResolverBuilder.BuildPathResolver(
                            mount,
                            new WorkspaceNodeFinder(wkInfo, mount, wkTreeHandler));
        }
    }
}
