/*
 * Finds the branch a workspace is working on, asking the workspace tree handler first and falling
 * back to the branch of a changeset. For workspaces where IsGameUIWorkspace is true, the changeset
 * and repository come from the workspace selector. For other workspaces they are the changeset
 * loaded at the mount point and the mount's repository. The lookup yields null when the mount, the
 * changeset or a branch id is missing.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class WorkingBranchCalculator
    {
        /// <summary>
        /// A null mount gives null at once, and a branch returned by TryGetWorkingBranch takes
        /// precedence over both fallbacks.
        /// </summary>
        public static BranchInfo GetWorkingBranch(
            WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            if (mount == null)
                return null;

            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            BranchInfo workingBranch = workspaceTreeHandler.TryGetWorkingBranch(
                wkInfo, mount);

            if (workingBranch != null)
                return workingBranch;

            if (workspaceTreeHandler.IsGameUIWorkspace(wkInfo))
                return GetWorkingBranchForPartialWorkspace(wkInfo);

            return GetWorkingBranchFromLoadedChangeset(wkInfo, mount);
        }

        /// <summary>
        /// The mount is taken at the workspace root, so a null workspace, or a root with no mount
        /// point, yields null.
        /// </summary>
        public static BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return null;

            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            return GetWorkingBranch(wkInfo,
                workspaceTreeHandler.GetMountPointFromPath(wkInfo.ClientPath));
        }

        public static BranchInfo GetWorkingBranchForPartialWorkspace(
            WorkspaceInfo wkInfo)
        {
            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            var selector = selectorHandler.GetSelector(wkInfo, false);

            return GetWorkingBranchFromChangeset(
                selectorHandler.GetTargetChangeset(selector),
                selectorHandler.GetTargetRepInfo(selector));
        }

        static BranchInfo GetWorkingBranchFromLoadedChangeset(
            WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            long workingCsetNumber = workspaceTreeHandler.GetLoadedChangeset(
                wkInfo, mount);

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

            return GetWorkingBranchFromChangeset(workingCsetNumber, repInfo);
        }

        /// <summary>
        /// A missing changeset or a BranchId of -1 means no branch can be determined, so null is
        /// returned without asking the branch handler.
        /// </summary>
        static BranchInfo GetWorkingBranchFromChangeset(
            long workingCsetNumber, RepositoryInfo repInfo)
        {
            ChangesetInfo loadedCsetInfo =
                CmConnection.Get().GetItemHandler(repInfo.Server).GetChangesetInfo(
                    repInfo.Id, workingCsetNumber);

            if (loadedCsetInfo == null || loadedCsetInfo.BranchId == -1)
                return null;

            return CmConnection.Get().GetBranchHandler(repInfo.Server).GetBranchInfo(
                repInfo.Id, loadedCsetInfo.BranchId);
        }
    }
}
