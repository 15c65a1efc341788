/*
 * Classifies a configuration tree node's checkbox from its IsLoaded and IsChecked flags and from
 * whether its whole subtree is checked, giving a drawing size and a directory update mode.
 */
using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class ConfigurationTreeNodeCheck
    {
        /// <summary>
        /// True when every descendant is checked, or when the node is loaded but unchecked.
        /// </summary>
        public static bool IsFullCheck(ConfigurationTreeNode configurationTreeNode)
        {
            return GetDirectoryUpdateMode(configurationTreeNode) == DirectoryUpdateMode.Automatic ||
                IsUnloadedNode(configurationTreeNode);
        }

        public enum Size
        {
            Small,

            Medium,

            Big
        }

        /// <summary>
        /// Null gives Big; loaded but unchecked gives Small; checked but not loaded gives Medium.
        /// The two remaining combinations, loaded and checked or neither, give Big.
        /// </summary>
        public static ConfigurationTreeNodeCheck.Size GetCheckSize(ConfigurationTreeNode configurationTreeNode)
        {
            if (configurationTreeNode == null)
                return ConfigurationTreeNodeCheck.Size.Big;

            if (IsUnloadedNode(configurationTreeNode))
                return ConfigurationTreeNodeCheck.Size.Small;

            if (IsLoadedNode(configurationTreeNode))
                return ConfigurationTreeNodeCheck.Size.Medium;

            return ConfigurationTreeNodeCheck.Size.Big;
        }

        /// <summary>
        /// Null counts as Automatic; otherwise the mode is Automatic only when every descendant is
        /// checked.
        /// </summary>
        public static DirectoryUpdateMode GetDirectoryUpdateMode(ConfigurationTreeNode configurationTreeNode)
        {
            if (configurationTreeNode == null)
                return DirectoryUpdateMode.Automatic;

            return HasAllChildrenChecked(configurationTreeNode) ?
                DirectoryUpdateMode.Automatic : DirectoryUpdateMode.Manual;
        }

        /// <summary>
        /// Recurses through all descendants, and a node with no children counts as fully checked,
        /// so a file or empty directory yields true. The node's own IsChecked is not examined, only
        /// that of its descendants.
        /// </summary>
        static bool HasAllChildrenChecked(ConfigurationTreeNode configurationTreeNode)
        {
            if (configurationTreeNode == null)
                return false;

            if (!configurationTreeNode.HasChildren)
                return true;

            foreach (ConfigurationTreeNode child in configurationTreeNode.Children)
            {
                if (!child.IsChecked)
                    return false;

                if (!HasAllChildrenChecked(child))
                    return false;
            }

            return true;
        }

        static bool IsUnloadedNode(ConfigurationTreeNode node)
        {
            return node.IsLoaded && !node.IsChecked;
        }

        static bool IsLoadedNode(ConfigurationTreeNode node)
        {
            return !node.IsLoaded && node.IsChecked;
        }
    }
}
