/*
 * Recursively copies a TreeNode tree into a ConfigurationTreeNode tree, tagging every node with
 * the mount point it belongs to. Crossing an xlink node builds a new mount from the xlink GUID and
 * the parent mount id. Its repository spec is resolved against the parent mount's spec, and that
 * mount applies to the xlink node and everything below it. Xlink configuration nodes are appended
 * to xlinkNodes in depth-first preorder.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    internal static class TreeNodeConverter
    {
        internal static ConfigurationTreeNode ConvertTree(
            MountPoint mount,
            TreeNode node,
            IList<ConfigurationTreeNode> xlinkNodes)
        {
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                Xlink xlink = XlinkTreeNode.GetXlink(node);
                // Only the local parameter is reassigned, so siblings of the xlink node keep the
                // parent's mount.
                mount = new MountPoint(
                    MountPointId.BuildForXlink(xlink.GUID, mount.Id),
                    XlinkResolver.Get().GetValidRepositorySpec(xlink, mount.RepSpec));
            }

            ConfigurationTreeNode configNode = BuildConfigurationNode(mount, node);

            if (configNode.IsXlink)
                xlinkNodes.Add(configNode);

            if (!node.HasChildren)
                return configNode;

            foreach (TreeNode child in node.Children)
                configNode.AddChild(ConvertTree(mount, child, xlinkNodes));

            return configNode;
        }

        static ConfigurationTreeNode BuildConfigurationNode(
            MountPoint mount, TreeNode node)
        {
            // The xlink is taken with as, so a value that is not a ClientXlink becomes null.
            return new ConfigurationTreeNode(
                node.Name,
                node.RevInfo,
                mount,
                null,
                XlinkTreeNode.GetXlink(node) as ClientXlink,
                node.ItemFSProtection,
                false);
        }
    }
}
