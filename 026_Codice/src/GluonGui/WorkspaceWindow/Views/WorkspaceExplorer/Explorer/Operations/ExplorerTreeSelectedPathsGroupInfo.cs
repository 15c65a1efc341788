/*
 * Sums up a selection in the workspace explorer tree into a SelectedPathsGroupInfo.
 * ConfigurationTreeNodeWithFullPath pairs each tree node with its full disk path and, in one
 * constructor, a relative path that starts with a slash. Get starts the every-selected flags at
 * true and folds each node into them with AND. It folds the any-selected flags with OR. It sets
 * the common name, extension or path to null as soon as a node differs. The status checks always
 * report private nodes as not checked in, not changed and not checked out. For controlled nodes
 * they ask the Plastic API and the status loader.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class ConfigurationTreeNodeWithFullPath
    {
        public readonly ConfigurationTreeNode Node;
        public readonly string RelativePath;
        public readonly string FullPath;

        /// <summary>
        /// This constructor leaves RelativePath null. Get then uses an empty string as the first
        /// node's common path.
        /// </summary>
        public ConfigurationTreeNodeWithFullPath(
            ConfigurationTreeNode configurationTreeNode, string fullPath)
        {
            Node = configurationTreeNode;
            FullPath = fullPath;
        }

        /// <summary>
        /// Builds the full path from the workspace path and the relative path, and makes
        /// RelativePath start with a slash: null or empty gives "/", and "a/b.txt" gives
        /// "/a/b.txt".
        /// </summary>
        public ConfigurationTreeNodeWithFullPath(
            ConfigurationTreeNode configurationTreeNode, string relativePath, string wkPath)
        {
            Node = configurationTreeNode;
            FullPath = GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.FullPath.Get(
                wkPath, relativePath);

            if (string.IsNullOrEmpty(relativePath))
            {
                RelativePath = "/";
                return;
            }

            RelativePath = relativePath.StartsWith("/") ? relativePath : "/" + relativePath;
        }
    }

    public static class ExplorerTreeSelectedPathsGroupInfo
    {
        public static SelectedPathsGroupInfo Get(
            List<ConfigurationTreeNodeWithFullPath> selectedNodes,
            StatusLoader statusLoader)
        {
            SelectedPathsGroupInfo result = new SelectedPathsGroupInfo();

            // An empty list, or a null first entry or node, returns a default result with every
            // flag unset.
            if (selectedNodes.Count == 0 ||
                selectedNodes[0] == null ||
                selectedNodes[0].Node == null)
            {
                return result;
            }

            // The every-selected flags start true, so the AND in the loop leaves each one true
            // only if all nodes pass.
            result.SelectedCount = selectedNodes.Count;
            result.IsCheckedoutEverySelected = true;
            result.IsDirectoryEverySelected = true;
            result.IsCheckedinEverySelected = true;
            result.IsChangedEverySelected = true;

            ConfigurationTreeNodeWithFullPath firstNode = selectedNodes[0];

            // A node counts as controlled whenever it is not a PrivateConfigurationTreeNode.
            result.FirstIsControlled = firstNode.Node as PrivateConfigurationTreeNode == null;
            result.FirstIsDirectory = firstNode.Node.IsDirectory;
            result.FilterInfo.CommonName = firstNode.Node.Name;
            result.FilterInfo.CommonExtension = Path.GetExtension(firstNode.Node.Name);
            result.FilterInfo.CommonFullPath = firstNode.RelativePath ?? string.Empty;

            foreach (ConfigurationTreeNodeWithFullPath node in selectedNodes)
            {
                result.IsAnyPrivateSelected |= node.Node as PrivateConfigurationTreeNode != null;
                result.IsDirectoryEverySelected &= node.Node.IsDirectory;
                result.IsCheckedinEverySelected &= IsCheckedIn(node, statusLoader);
                result.IsChangedEverySelected &= IsChanged(node, statusLoader);
                result.IsCheckedoutEverySelected &= IsCheckedOut(node);
                result.IsAnyDirectorySelected |= node.Node.IsDirectory;
                result.FilterInfo.IsAnyIgnoredSelected |= IsIgnored(node);
                result.FilterInfo.IsAnyHiddenChangedSelected |= IsHiddenChanged(node);

                // With a single selected node, the common values stay those of that node.
                if (result.SelectedCount == 1)
                    continue;

                // The first node matches itself, so only a differing later node clears a value.
                // For a.txt and b.txt the common extension stays .txt but the common name becomes
                // null.
                if (result.FilterInfo.CommonName != node.Node.Name)
                    result.FilterInfo.CommonName = null;

                if (result.FilterInfo.CommonExtension != Path.GetExtension(node.Node.Name))
                    result.FilterInfo.CommonExtension = null;

                if (result.FilterInfo.CommonFullPath != node.FullPath)
                    result.FilterInfo.CommonFullPath = null;
            }

            // HasCutItems comes from MoveOperation's shared cut list, not from this selection.
            result.HasCutItems = MoveOperation.HasCutItems;
            return result;
        }

        /// <summary>
        /// Only private nodes are checked against the ignored-files filter, using their full path.
        /// </summary>
        static bool IsIgnored(ConfigurationTreeNodeWithFullPath node)
        {
            if (node.Node as PrivateConfigurationTreeNode == null)
                return false;

            Codice.Client.BaseCommands.IgnoredFilesFilter filter =
                PlasticGui.WorkspaceWindow.FilterManager.Get().GetIgnoredFilter();

            return filter.IsIgnored(node.FullPath);
        }

        /// <summary>
        /// Only controlled nodes are checked against the hidden-changes filter.
        /// </summary>
        static bool IsHiddenChanged(ConfigurationTreeNodeWithFullPath node)
        {
            if (node.Node as PrivateConfigurationTreeNode != null)
                return false;

            Codice.Client.BaseCommands.HiddenChangesFilesFilter filter =
                PlasticGui.WorkspaceWindow.FilterManager.Get().GetHiddenChangesFilter();

            return filter.IsHiddenChanged(node.FullPath);
        }

        /// <summary>
        /// Checked in means: controlled, with revision info, and not checked out. A directory
        /// passes on these alone. A file must also be neither copied nor moved, and its status must
        /// not show a change.
        /// </summary>
        static bool IsCheckedIn(ConfigurationTreeNodeWithFullPath node, StatusLoader statusLoader)
        {
            if (node.Node as PrivateConfigurationTreeNode != null)
                return false;

            if (node.Node == null)
                return true;

            if (node.Node.RevInfo == null || node.Node.RevInfo.CheckedOut)
                return false;

            if (node.Node.IsDirectory)
                return true;

            bool isMoved;

            // IsCopied also reports the moved state through isMoved. Either one being true means
            // the item is not checked in.
            if (Plastic.API.IsCopied(node.FullPath, out isMoved) ||
                isMoved)
            {
                return false;
            }

            if (IsStatusChanged(node, statusLoader))
                return false;

            return true;
        }

        /// <summary>
        /// Changed means a controlled file that has revision info, is not checked out, and whose
        /// status string contains the localized changed label. Directories never count as changed.
        /// </summary>
        static bool IsChanged(ConfigurationTreeNodeWithFullPath node, StatusLoader statusLoader)
        {
            if (node.Node as PrivateConfigurationTreeNode != null)
                return false;

            if (node.Node == null)
                return true;

            if (node.Node.RevInfo == null || node.Node.RevInfo.CheckedOut)
                return false;

            if (node.Node.IsDirectory)
                return false;

            if (!IsStatusChanged(node, statusLoader))
                return false;

            return true;
        }

        /// <summary>
        /// Checked out also covers items that are copied or moved without a checkout. A controlled
        /// node without revision info is not checked out.
        /// </summary>
        static bool IsCheckedOut(ConfigurationTreeNodeWithFullPath node)
        {
            if (node.Node as PrivateConfigurationTreeNode != null)
                return false;

            if (node.Node == null)
                return true;

            // This query runs before the revision-info test, so it is made for every controlled
            // node.
            bool isCopied = Plastic.API.IsCopied(node.FullPath, out bool isMoved);

            if (node.Node.RevInfo == null ||
                (!node.Node.RevInfo.CheckedOut && !isCopied && !isMoved))
                return false;

            return true;
        }

        /// <summary>
        /// Looks for the localized changed label inside the node's status text. A null loader gives
        /// an empty string, so the result is false.
        /// </summary>
        static bool IsStatusChanged(
            ConfigurationTreeNodeWithFullPath node, StatusLoader statusLoader)
        {
            string statusStr = statusLoader == null ?
                string.Empty : statusLoader.GetStatusStr(node.Node);

            return statusStr.Contains(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.StatusChanged));
        }
    }
}
