/*
 * Creates the path resolver used by merge. A finder over the workspace nodes for the given mount
 * is wrapped in a plain resolver for the workspace root, or in a mount-aware resolver that first
 * converts paths through the mount.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Builds a <see cref="MergePathResolver"/> depending on whether the mount point
    /// is the workspace root or a nested mount point.
    /// </summary>
    public static class MergePathResolverBuilder
    {
        /// <summary>
        /// Overload that builds a WorkspaceNodeFinder for this workspace and mount, then picks the
        /// resolver type from the mount.
        /// </summary>
        public static MergePathResolver BuildPathResolver(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceItemFinder wkItemFinder)
        {
            MergePathResolver.IPathFinder finder =
                BuildWorkspaceNodeFinder(wkInfo, mount, wkItemFinder);

            return BuildPathResolver(mount, finder);
        }

        public static MergePathResolver BuildPathResolver(
            MountPointWithPath mount,
            MergePathResolver.IPathFinder finder)
        {
            return mount.IsWorkspaceRoot
                ? new MergePathResolver(finder)
                : new MergeMountedPathResolver(finder, mount);
        }

        public static WorkspaceNodeFinder BuildWorkspaceNodeFinder(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceItemFinder wkItemFinder)
        {
            return new WorkspaceNodeFinder(wkInfo, mount, wkItemFinder);
        }
    }
}
