/*
 * Resolves the mount point to merge in. With no cm path, it asks the tree handler for the mount of
 * the given repository. With a cm path, it takes the mount at that path and requires it to belong
 * to the given repository.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Trees;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.ConflictPath;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.Client.Common.Threading;
using Codice.Client.Common.Locks;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.Client.BaseCommands.BranchExplorer;

namespace Codice.Client.BaseCommands.Merge
{
    public static class GetMountPointForRep
    {
        public static MountPointWithPath Get(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string mountCmPath,
            IWorkspaceTreeHandler treeHandler)
        {
            if (string.IsNullOrEmpty(mountCmPath))
                return treeHandler.GetMountPointFromRep(wkInfo, repInfo);

            MountPointWithPath result = treeHandler
                .GetMountPointFromCmPath(wkInfo, mountCmPath);

            // A path that resolves to a mount of a different repository throws
            // InvalidMountPointException instead of returning that mount.
            if (!result.RepSpec.EqualsToRepInfo(repInfo))
                throw new InvalidMountPointException(result, wkInfo);

            return result;
        }
    }
}
