/*
 * Returns the xlink for a mount point from the workspace tree captured once at construction, or
 * null when no tree was found for the workspace.
 */
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.BranchExpansion
{
    internal class WorkspaceClientXlinkFinder :
        CheckoutBranchSolver.IClientXlinkFinder
    {
        internal WorkspaceClientXlinkFinder(
            WorkspaceInfo wkInfo)
        {
            mWkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
        }

        public Codice.Client.Commands.Xlinks.ClientXlink GetClientXlink(
            MountPointWithPath mount)
        {
            if (mWkTree == null)
                return null;

            return mWkTree.GetXlinkForMountPoint(mount);
        }

        WorkspaceTree mWkTree;
    }
}
