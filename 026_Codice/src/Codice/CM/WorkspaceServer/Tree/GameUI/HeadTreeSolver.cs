/*
 * Builds the workspace head tree, meaning the tree of the branch head or changeset that the
 * selector targets, with xlinks expanded. One variant returns a ConfigurationTreeNode tree under
 * the workspace root mount; the other returns a TreeNode tree under MountPointId.WORKSPACE_ROOT.
 * Both resolve the root target, load its tree at "/" and pass the collected xlink nodes to
 * XlinksExpander. The root branch serves as both root and parent branch. Each variant returns null
 * when there is no target repository or no tree.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Xlinks;
using Codice.CM.WorkspaceServer.DataStore.Trees;
using Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    /// <summary>
    /// Holds the outcome of expanding one xlink. When expansion fails, ResolutionError holds the
    /// exception and the xlink's ChangesetId is -1.
    /// </summary>
    internal class XlinkInfo
    {
        internal ClientXlink Xlink;
        internal MountPointId MountId;
        internal System.Exception ResolutionError;
    }

    public class HeadTreeSolver
    {
        public static ConfigurationTreeNode GetHeadConfigurationTree(WorkspaceInfo wkInfo)
        {
            // This throws when the workspace has no selector and returns null when the selector
            // has no target repository.
            TargetInfo rootTargetInfo = TargetSolver.GetRootTargetInfo(wkInfo);

            if (rootTargetInfo == null)
                return null;

            MountPoint wkRootMount = MountPoint.BuildWorkspaceRootMountPoint(rootTargetInfo.Repository.GetRepSpec());

            MountTreeContent<ConfigurationTreeNode> targetTree =
                TargetTreeLoader.GetTargetConfigurationTree(
                    wkInfo,
                    wkRootMount,
                    rootTargetInfo.Repository,
                    rootTargetInfo.Changeset,
                    "/");

            if (targetTree == null)
                return null;

            HeadTreeContent<ConfigurationTreeNode> configurationTree = new HeadTreeContent<ConfigurationTreeNode>();
            configurationTree.Tree = targetTree.Tree;

            ConfigurationNodeAdapter adapter = new ConfigurationNodeAdapter();
            // When the root target is a fixed changeset, Branch is null, so every top-level xlink
            // stays at its own changeset.
            XlinksExpander.ExpandXlinks(
                wkInfo,
                wkRootMount.Id,
                targetTree.XlinkNodes,
                rootTargetInfo.Branch,
                rootTargetInfo.Branch,
                adapter,
                configurationTree.Xlinks);

            return configurationTree.Tree;
        }

        public static GameUITreeContent GetHeadTree(WorkspaceInfo wkInfo)
        {
            // A null root target makes GetHeadTreeContent return null, so this method returns null
            // before rootTarget is dereferenced.
            TargetInfo rootTarget = TargetSolver.GetRootTargetInfo(wkInfo);
            HeadTreeContent<TreeNode> workspaceTree = GetHeadTreeContent(wkInfo, rootTarget);

            if (workspaceTree == null || workspaceTree.Tree == null)
                return null;

            // The root repository and changeset travel with the tree so callers know which head it
            // represents.
            return new GameUITreeContent
            {
                RootRepInfo = rootTarget.Repository,
                ChangesetId = rootTarget.Changeset,
                Tree = workspaceTree.Tree,
            };
        }

        internal static HeadTreeContent<TreeNode> GetHeadTreeContent(WorkspaceInfo wkInfo)
        {
            TargetInfo rootTarget = TargetSolver.GetRootTargetInfo(wkInfo);

            return GetHeadTreeContent(wkInfo, rootTarget);
        }

        /// <summary>
        /// Shared by both public entry points. It takes an already resolved root target so
        /// GetHeadTree can reuse that target's repository and changeset in its result.
        /// </summary>
        static HeadTreeContent<TreeNode> GetHeadTreeContent(WorkspaceInfo wkInfo, TargetInfo rootTarget)
        {
            if (rootTarget == null)
                return null;

            MountTreeContent<TreeNode> targetTree = TargetTreeLoader.GetTargetTree(
                wkInfo,
                MountPointId.WORKSPACE_ROOT,
                rootTarget.Repository,
                rootTarget.Changeset,
                "/");

            if (targetTree == null)
                return null;

            HeadTreeContent<TreeNode> workspaceTree = new HeadTreeContent<TreeNode>();
            workspaceTree.Tree = targetTree.Tree;

            TreeNodeAdapter adapter = new TreeNodeAdapter();
            XlinksExpander.ExpandXlinks(
                wkInfo,
                MountPointId.WORKSPACE_ROOT,
                targetTree.XlinkNodes,
                rootTarget.Branch,
                rootTarget.Branch,
                adapter,
                workspaceTree.Xlinks);

            return workspaceTree;
        }
    }
}
