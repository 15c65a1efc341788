/*
 * Decides whether any discarded-change warning lands on a workspace item that is already replaced
 * or copied. Each warning is mapped to its workspace path through a merge path resolver built for
 * the given mount. That path's changed-tree node is then checked.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.BaseCommands.Merge;

namespace Codice.Client.BaseCommands
{
    // Determines if the update we are trying to perform contains any of the paths
    // that will destoy the existing changesets
    internal static class DiscardedChangedWarningsUpdateChecker
    {
        internal static bool ContainsStopperWarning(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            List<DiffChanged> discardedChangedsWarnings,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            // Returns false before any resolver is built when there is nothing to check or no
            // mount to resolve paths against.
            if (discardedChangedsWarnings.Count == 0)
                return false;

            if (mount == null)
                return false;

            MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                wkInfo, mount, wkTreeHandler);

            OperationsApplierPath pathApplier = new OperationsApplierPath(
                wkInfo, pathResolver);

            foreach (DiffChanged discardedChangedsWarning in discardedChangedsWarnings)
            {
                string discardedPathInWk = pathApplier.GetDiffWkPath(discardedChangedsWarning);

                // Warnings with no workspace path, or whose path has no changed node, do not
                // count. The first replaced or copied node ends the scan with true.
                if (string.IsNullOrEmpty(discardedPathInWk))
                    continue;

                TreeChangedNode itemStatus = wkTreeHandler.GetChangedNodeForPath(
                    wkInfo, discardedPathInWk);

                if (itemStatus == null)
                    continue;

                if (itemStatus.Replaced)
                    return true;

                if (itemStatus.Copied)
                    return true;
            }

            return false;
        }
    }
}
