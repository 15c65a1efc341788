/*
 * Applies a user's check and uncheck actions to a configuration tree and rejects states that would
 * conflict with the workspace. The constructor builds two indexes: a changed-items cache rooted at
 * the workspace root mount, and a configuration node cache seeded with the loaded nodes. Check and
 * Uncheck first collect every node whose state must flip. While collecting they run validations
 * that throw CmConfigurationClientException on a conflict. The walks toggle nothing; all flips
 * happen together in UpdateCheckedStatus after every validation has passed. Separate passes use a
 * list of fully checked directories either to check not-loaded content or to mark it as checked
 * and loaded.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;

namespace Codice.Client.GameUI.Explorer
{
    public class WorkspaceConfigurator
    {
        /// <summary>
        /// Only nodes whose IsLoaded is true enter the configuration cache here. Later checks and
        /// unchecks add and remove nodes as they flip.
        /// </summary>
        public WorkspaceConfigurator(
            ConfigurationTreeNode configurationTree,
            TreeChangedNode changedTree)
        {
            mChangedCache = TreeChangedNodeCache.Build(
                MountPointId.WORKSPACE_ROOT, changedTree);
            mConfigurationCache = ConfigurationTreeNodeCache.Build(configurationTree,
                (ConfigurationTreeNode node) => node.IsLoaded);
        }

        public void Toggle(ConfigurationTreeNode node)
        {
            if (node.IsChecked)
            {
                Uncheck(node);
            } else Check(node);
        }

        /// <summary>
        /// Order matters. Unchecked ancestors are collected and validated first, then the node's
        /// name is tested against its checked siblings, then the subtree is walked. Only then are
        /// all collected nodes flipped together.
        /// </summary>
        public void Check(ConfigurationTreeNode node)
        {
            CmAssert.AssertTrue(!node.IsChecked,
                "An already checked node cannot be checked again. The interface should handle it");

            List<ConfigurationTreeNode> involvedNodes =
                new List<ConfigurationTreeNode>();

            ConfigurationTreeNode parent = mConfigurationCache.GetParent(node);

            // Checking a deep node also checks the chain of unchecked ancestors above it, stopping
            // at the first ancestor that is already checked.
            WalkParentsToCheck(parent, involvedNodes);

            CheckIsPathAlreadyUsed(node);

            LoadedNodesInWorkspace loadedNodesInWorkspace =
                LoadedNodesInWorkspace.BuildCache(node);

            WalkToCheck(node, loadedNodesInWorkspace, involvedNodes);

            // Ancestors come first in the list, followed by the subtree nodes in walk order.
            UpdateCheckedStatus(involvedNodes);
        }

        /// <summary>
        /// Flips every checked node in the subtree, including checked nodes under unchecked ones.
        /// Ancestors are left as they are.
        /// </summary>
        public void Uncheck(ConfigurationTreeNode node)
        {
            CmAssert.AssertTrue(node.IsChecked,
                "An unchecked node cannot be unchecked. The interface should handle it");

            List<ConfigurationTreeNode> involvedNodes =
                new List<ConfigurationTreeNode>();

            WalkToUncheck(node, involvedNodes);

            UpdateCheckedStatus(involvedNodes);
        }

        /// <summary>
        /// For each fully checked directory that the cache still finds and that is checked, tries
        /// to check its not-loaded descendants. Returns the nodes that were actually toggled.
        /// </summary>
        public List<ConfigurationTreeNode> CheckNotLoadedContent(
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            List<ConfigurationTreeNode> checkedNodes =
                new List<ConfigurationTreeNode>();

            foreach (FullyCheckedDirectory fullyCheckedDir in fullyCheckedDirs)
            {
                ConfigurationTreeNode node = mConfigurationCache.GetConfigurationNode(
                    fullyCheckedDir.MountId, fullyCheckedDir.ItemId);

                // A fully checked directory deleted from the workspace is not handled.
                if (node == null)
                    continue;

                if (!node.IsChecked)
                    continue;

                // The directory itself is treated as having a loaded parent, so a name clash does
                // not stop it from being checked.
                CheckNotLoadedContent(node, true, checkedNodes);
            }

            return checkedNodes;
        }

        /// <summary>
        /// Walks breadth-first from each fully checked directory found in the cache and marks
        /// not-loaded, unchecked content as checked and loaded.
        /// </summary>
        public void SetUncheckedNotLodedContentAsCheckedLoaded(
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            Queue<ConfigurationTreeNode> toProcess = GetFullyCheckedDirsNodes(fullyCheckedDirs);
            SetUncheckedNotLodedContentAsCheckedLoaded(toProcess);
        }

        static void SetUncheckedNotLodedContentAsCheckedLoaded(
            Queue<ConfigurationTreeNode> nodesToProccess)
        {
            while(nodesToProccess.Count > 0)
            {
                ConfigurationTreeNode node = nodesToProccess.Dequeue();

                // Unchecked loaded nodes are skipped together with their whole subtree. Unchecked
                // not-loaded nodes are converted and then descended into, and checked nodes are
                // descended into unchanged.
                if (!node.IsChecked)
                {
                    if (node.IsLoaded)
                        continue;

                    node.SetUncheckedNotLodedContentAsCheckedLoaded();
                }

                if (!node.HasChildren)
                    continue;

                foreach(ConfigurationTreeNode child in node.Children)
                    nodesToProccess.Enqueue(child);
            }
        }

        Queue<ConfigurationTreeNode> GetFullyCheckedDirsNodes(
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            Queue<ConfigurationTreeNode> fullyCheckedNodes = new Queue<ConfigurationTreeNode>();

            foreach (FullyCheckedDirectory fullyCheckedDir in fullyCheckedDirs)
            {
                ConfigurationTreeNode node = mConfigurationCache.GetConfigurationNode(
                    fullyCheckedDir.MountId, fullyCheckedDir.ItemId);

                // A fully checked directory deleted from the workspace is not handled.
                if (node == null)
                    continue;

                fullyCheckedNodes.Enqueue(node);
            }

            return fullyCheckedNodes;
        }

        /// <summary>
        /// Descends only into nodes that end up checked. Each child is told whether its own parent
        /// is loaded.
        /// </summary>
        void CheckNotLoadedContent(
            ConfigurationTreeNode node,
            bool bIsParentLoaded,
            List<ConfigurationTreeNode> checkedNodes)
        {
            if (!node.IsLoaded)
            {
                // If the parent is not loaded, the child is not checked by default
                // to avoid conflicting or uncompleted states on the workspace
                bool bNodeChecked = CheckNodeIfPossible(node, bIsParentLoaded);

                if (bNodeChecked)
                    checkedNodes.Add(node);
            }

            // When the check was refused, the node stays unchecked and its subtree is not visited.
            if (!node.IsChecked)
                return;

            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
                CheckNotLoadedContent(child, node.IsLoaded, checkedNodes);
        }

        /// <summary>
        /// Example: an unloaded child of a loaded parent is still checked even if a checked sibling
        /// has the same name. The same child under an unloaded parent is refused.
        /// </summary>
        bool CheckNodeIfPossible(
            ConfigurationTreeNode node,
            bool bIsParentLoaded)
        {
            // If an already loaded node is checked, it will be loaded a second time
            // causing an exception.
            if (mConfigurationCache.IsAlreadyLoaded(node))
                return false;

            // If a changed node is checked, it will be loaded automatically by the
            // normal update process, so it is better not to check it here.
            if (mChangedCache.IsChanged(node.Mount.Id, node.RevInfo.ItemId))
                return false;

            // Items in the top level are checked by default. They must be checked
            // even if there's a name conflict, otherwise the user has to solve it
            if (!bIsParentLoaded && IsPathAlreadyUsed(node))
                return false;

            // The node is also added to the cache so that later lookups through
            // mConfigurationCache see it.
            node.ToggleCheck();
            mConfigurationCache.AddToCache(node);
            return true;
        }


        /// <summary>
        /// Walks upward until the first checked ancestor or the root. Each unchecked ancestor must
        /// pass all three validations before it is collected, and any failure throws.
        /// </summary>
        void WalkParentsToCheck(
            ConfigurationTreeNode parent,
            List<ConfigurationTreeNode> involvedNodes)
        {
            while (parent != null)
            {
                if (parent.IsChecked)
                    return;

                CheckIsPathAlreadyUsed(parent);
                CheckIsAlreadyChanged(parent);
                CheckIsDirectoryAlreadyLoaded(parent);

                involvedNodes.Add(parent);
                parent = mConfigurationCache.GetParent(parent);
            }
        }

        /// <summary>
        /// Unchecked files are handed to UnloadFileIfAlreadyLoaded and not descended into.
        /// Unchecked directories are validated and collected. Checked nodes are only descended
        /// into.
        /// </summary>
        void WalkToCheck(
            ConfigurationTreeNode node,
            LoadedNodesInWorkspace loadedInWkNodes,
            List<ConfigurationTreeNode> involvedNodes)
        {
            // A not-loaded node already present in the workspace is skipped along with its whole
            // subtree.
            if (!node.IsLoaded && loadedInWkNodes.Contains(node))
                return;

            // MR 6.0.16.? changed nodes shouldn't affect their children because the UI is not
            // allowing to configure the workspace in that case
            if (!node.IsChecked)
            {
                CheckIsAlreadyChanged(node);

                // If it were checked when the parent was checked, the
                // directory would be added twice
                if (!node.IsDirectory)
                {
                    UnloadFileIfAlreadyLoaded(node, involvedNodes);
                    return;
                }

                CheckIsDirectoryAlreadyLoaded(node);
                involvedNodes.Add(node);
            }

            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
                WalkToCheck(child, loadedInWkNodes, involvedNodes);
        }

        /// <summary>
        /// Collects both the cached node with the same mount and item id, if there is one, and the
        /// node itself, so both are flipped in UpdateCheckedStatus.
        /// </summary>
        void UnloadFileIfAlreadyLoaded(
            ConfigurationTreeNode node,
            List<ConfigurationTreeNode> involvedNodes)
        {
            // For an already loaded node, the node from the configured tree is returned.
            // For a not loaded node, a config tree node built from the current node is
            // returned. For the full solution it is required to load the dependencies
            // of dll and pdb files, so if it were already loaded, the current node
            // contains the no longer existent item id and the dependencies will not be
            // be resolved.
            ConfigurationTreeNode cachedNode =
                mConfigurationCache.GetConfigurationNode(node.Mount.Id, node.RevInfo.ItemId);

            if (cachedNode != null)
                involvedNodes.Add(cachedNode);

            involvedNodes.Add(node);
        }

        /// <summary>
        /// Every checked node in the subtree must pass the changed-item test; one changed node
        /// aborts the whole uncheck.
        /// </summary>
        void WalkToUncheck(
            ConfigurationTreeNode node,
            List<ConfigurationTreeNode> involvedNodes)
        {
            if (node.IsChecked)
            {
                // This call throws an exception when needed
                CheckIsAlreadyChanged(node);
                involvedNodes.Add(node);
            }

            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
                WalkToUncheck(child, involvedNodes);
        }

        /// <summary>
        /// Returns quietly when the item is unchanged. Otherwise it throws one of three messages:
        /// one for the workspace root, one for a non-directory revision, and one for a directory.
        /// </summary>
        void CheckIsAlreadyChanged(ConfigurationTreeNode node)
        {
            if (!mChangedCache.IsChanged(
                    node.Mount.Id, node.RevInfo.ItemId, out string changedNodeWkPath))
                return;

            string relativeWkPathToThrow = mConfigurationCache.GetRelativeWkPathForConfigurationNode(
                node);

            // An empty relative path identifies the configuration root.
            if (string.IsNullOrEmpty(relativeWkPathToThrow))
            {
                throw new CmConfigurationClientException(
                    "WK_CONFIGURATION_ROOT_ALREADY_CHANGED");
            }

            if(node.RevInfo != null && node.RevInfo.Type != EnumRevisionType.enDirectory)
            {
                throw new CmConfigurationClientException(
                    "WK_CONFIGURATION_FILE_ALREADY_CHANGED",
                    relativeWkPathToThrow,
                    changedNodeWkPath);
            }

            throw new CmConfigurationClientException(
                "WK_CONFIGURATION_DIR_ALREADY_CHANGED",
                relativeWkPathToThrow,
                changedNodeWkPath);
        }

        /// <summary>
        /// Throws when the cache reports the node as already loaded elsewhere, giving both paths in
        /// the message.
        /// </summary>
        void CheckIsDirectoryAlreadyLoaded(ConfigurationTreeNode node)
        {
            string loadedNodeWkPath;

            if (!mConfigurationCache.IsAlreadyLoaded(node, out loadedNodeWkPath))
                return;

            string relativeWkPathToThrow = mConfigurationCache.GetRelativeWkPathForConfigurationNode(node);

            throw new CmConfigurationClientException(
                "WK_CONFIGURATION_ITEM_ALREADY_LOADED", relativeWkPathToThrow, loadedNodeWkPath);
        }

        void CheckIsPathAlreadyUsed(ConfigurationTreeNode node)
        {
            if (!IsPathAlreadyUsed(node))
                return;

            throw new CmConfigurationClientException("WK_CONFIGURATION_PATH_ALREADY_IN_USE",
                mConfigurationCache.GetRelativeWkPathForConfigurationNode(node));
        }

        /// <summary>
        /// Only checked siblings under a checked parent count. Callers pass unchecked nodes; a
        /// checked node would match its own name.
        /// </summary>
        bool IsPathAlreadyUsed(ConfigurationTreeNode node)
        {
            ConfigurationTreeNode parent = mConfigurationCache.GetParent(node);

            if (parent == null)
                return false;

            if (!parent.IsChecked)
                return false;

            CmAssert.AssertTrue(parent.HasChildren, "The parent node should have children");

            foreach (ConfigurationTreeNode child in parent.Children)
            {
                if (!child.IsChecked)
                    continue;

                if (!PathHelper.IsSameName(child.Name, node.Name))
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// The cache is updated from the state before the toggle. For example, a checked node is
        /// removed from the cache and becomes unchecked, and an unchecked node is added and becomes
        /// checked.
        /// </summary>
        void UpdateCheckedStatus(List<ConfigurationTreeNode> involvedNodes)
        {
            foreach (ConfigurationTreeNode node in involvedNodes)
            {
                if (node.IsChecked)
                    mConfigurationCache.RemoveFromCache(node);
                else
                    mConfigurationCache.AddToCache(node);

                node.ToggleCheck();
            }
        }

        /// <summary>
        /// Configuration nodes seeded with loaded nodes and kept in step with every flip made by
        /// this class.
        /// </summary>
        ConfigurationTreeNodeCache mConfigurationCache;
        /// <summary>
        /// Built once at construction and only queried afterwards.
        /// </summary>
        TreeChangedNodeCache mChangedCache;
    }

    /// <summary>
    /// Carries a message id and its arguments to CmClientException.
    /// </summary>
    public class CmConfigurationClientException : CmClientException
    {
        public CmConfigurationClientException(string messageId, params
            object[] param) : base(messageId, param)
        {
        }
    }
}
