/*
 * Central contract for a workspace's tree. On top of the four finder interfaces it inherits, it
 * reads and updates workspace tree nodes and lists checked-out revisions, changes and status. It
 * tracks the loaded changeset and transformer rules, and resolves working branches, xlinks and
 * mount point resolvers. It also hands out internal trees around a reader lock. Most members take
 * the WorkspaceInfo first, while some overloads work from a path alone.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Inherits the item, mount, loaded-changeset and node finder contracts, so an implementation
    /// of this interface answers all of those lookups too.
    /// </summary>
    public interface IWorkspaceTreeHandler : 
        IWorkspaceItemFinder, 
        IWorkspaceMountFinder, 
        IWorkspaceLoadedChangesetFinder, 
        IWorkspaceWkNodeFinder
    {
        RepositoryInfo GetRepositoryFromPath(string path);

        WorkspaceTreeNode WkGetWorkspaceTreeNode(string path);

        /// <summary>
        /// Batch form of WkGetWorkspaceTreeNode: takes an array of paths and returns an array of
        /// nodes.
        /// </summary>
        WorkspaceTreeNode[] WkGetWorkspaceTreeNodes(string[] paths);

        void UpdateNode(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkNode);

        void UpdateNodeInWorkspaceTreeAndChangedTree(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkNode);

        /// <summary>
        /// fsProtection is an int, the same type ICheckItemAttributes.GetItemFSProtection returns.
        /// </summary>
        void UpdateFsProtectionInWorkspaceTreeAndChangedTree(
            WorkspaceInfo wkInfo,
            string path,
            int fsProtection);

        void Move(
            WorkspaceInfo wkInfo,
            string oldPath,
            string newPath);

        WorkspaceTreeNode GetWorkspaceContentForItem(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            object itemId);

        long GetWorkspaceContentCount(
            WorkspaceInfo wkInfo,
            string path);

        void DeleteWorkspaceRevisions(
            WorkspaceInfo wkInfo,
            IList paths);

        IList WkGetCheckedOutRevisions(
            WorkspaceInfo wkInfo);

        string[] GetItemLastPath(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            long[] itemIds);

        IList GetWorkspaceStatus(
            WorkspaceInfo wkInfo,
            bool bSelector);

        IList GetRepositoriesFromWorkspace(
            WorkspaceInfo wkInfo);

        void SaveTree(
            WorkspaceInfo wkInfo);

        TreeChangedNode GetChangesTree(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// Changes tree limited to the given paths. bRecursive and bIgnoreErrors come from the
        /// caller, and ItemError entries are returned through the out list.
        /// </summary>
        TreeChangedNode GetChangesTreeForPaths(
            WorkspaceInfo wkInfo,
            string[] paths,
            bool bRecursive,
            bool bIgnoreErrors,
            out List<ItemError> ignoredErrors);

        TreeChangedNode GetChangedNodeForPath(
            WorkspaceInfo wkInfo,
            string path);

        BranchInfo GetWorkingBranch(string path);

        BranchInfo GetWorkingBranch(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount);

        /// <summary>
        /// TryGetWorkingBranch mirrors both GetWorkingBranch overloads: one by path, one by
        /// workspace and mount.
        /// </summary>
        BranchInfo TryGetWorkingBranch(string path);

        BranchInfo TryGetWorkingBranch(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount);

        void UpdateLoadedChangeset(
            WorkspaceInfo wkInfo,
            long csetId);

        void UpdateAppliedTransformerRules(
            WorkspaceInfo wkInfo,
            IList<ExtendedTransformerRule> rules);

        /// <summary>
        /// Takes the mounts and the directory trees as two separate lists, plus a flag about
        /// preserving checkouts.
        /// </summary>
        void OverrideLoadedDirectoryRevisions(
            WorkspaceInfo wkInfo,
            List<MountPoint> mounts,
            List<TreeNode> trees,
            bool bPreserveCheckouts);

        long GetLoadedBranchIdBasedOnChanges(WorkspaceInfo wkInfo);

        bool HasChanges(WorkspaceInfo wkInfo);

        WorkspaceXlinkList GetWorkspaceXlinks(
            WorkspaceInfo wkInfo);

        IList<ExtendedTransformerRule> GetTransformerRules(
            WorkspaceInfo wkInfo);

        string GetPartialXlinkedCmPath(
            string wksPath,
            Xlink xlink,
            out WorkspaceXlink wkXlink);

        ClientXlink GetXlinkForPath(string wkPath);

        ClientXlink GetXlinkForPath(
            WorkspaceInfo wkInfo,
            string wkPath);

        ClientXlink GetXlinkForMountPointId(
            WorkspaceInfo wkInfo,
            MountPointId mountId);

        IMountPointResolver GetMountPointResolver(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// Besides the workspace form, a resolver can be built directly from mount points and
        /// transformer rules, such as the list GetTransformerRules returns.
        /// </summary>
        IMountPointResolver GetMountPointResolver(
            IList<MountPointWithPath> mountPoints,
            IList<ExtendedTransformerRule> transfomerRules);

        string GetMountPointRootPathFromPath(
            WorkspaceInfo wkInfo,
            string wkPath);

        string GetMountPointRelativeOriginalCmPath(
            WorkspaceInfo wkInfo,
            string cmPath);

        IDictionary GetLoadedItems(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount);

        void CleanWorkspaceForNewRepository(
            WorkspaceInfo wkInfo,
            RepositoryInfo newRepInfo,
            TreeNode newRepRoot);

        WktreeNodeStatus GetWorkspaceTreeNodeStatus(
            WorkspaceInfo wkInfo,
            string wkPath);

        /// <summary>
        /// Returns the item id as an untyped object and its mount point id through the out
        /// parameter, the same pair the item finder methods take.
        /// </summary>
        object GetItemIdWithMountPointIdFromPath(
            WorkspaceInfo wkInfo,
            string wkPath,
            out MountPointId mountId);

        /// <summary>
        /// Returns an IWorkspaceTreeOperationsChecker for one workspace and mount. That interface
        /// ends with a Close member.
        /// </summary>
        IWorkspaceTreeOperationsChecker GetWorkspaceTreeOperationsChecker(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount);

        void SetAsGameUIWorkspace(
            WorkspaceInfo wkInfo);

        bool IsGameUIWorkspace(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// AcquireReaderLock and ReleaseReaderLock bracket the Unsafe... getters declared between
        /// them, which return internal tree objects of the workspace. Pair every acquire with a
        /// release on the same workspace.
        /// </summary>
        void AcquireReaderLock(
            WorkspaceInfo wkInfo);

        TreeChangedNode UnsafeGetInternalChangesTree(
            WorkspaceInfo wkInfo);

        WorkspaceTreeNode UnsafeGetInternalWorkspaceTreeNode(
            WorkspaceInfo wkInfo,
            string path);

        WorkspaceTreeNode UnsafeGetInternalNodeFromCmPath(
            WorkspaceInfo wkInfo,
            string cmPath);

        void ReleaseReaderLock(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns another internal object of the workspace, named like the Unsafe getters.
        /// </summary>
        LocalItemIdSequencer GetInternalWorkspaceLocalItemIdSequencer(
            WorkspaceInfo wkInfo);
    }
}
