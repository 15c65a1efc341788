/*
 * Exposes ConfigurationTreeNode through INodeAdapter so that XlinksExpander can expand xlinks on
 * configuration trees. Each member forwards directly to the node's own properties or methods.
 */
using System.Collections;

using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Trees;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    class ConfigurationNodeAdapter : INodeAdapter<ConfigurationTreeNode>
    {
        public bool HasChildren(ConfigurationTreeNode node)
        {
            return node.HasChildren;
        }

        public IEnumerable GetChildren(ConfigurationTreeNode node)
        {
            return node.Children;
        }

        public bool IsXlinkNode(ConfigurationTreeNode node)
        {
            return node.IsXlink;
        }

        public ClientXlink GetXlink(ConfigurationTreeNode node)
        {
            return node.Xlink;
        }

        public RevisionInfo GetRevision(ConfigurationTreeNode node)
        {
            return node.RevInfo;
        }

        /// <summary>
        /// Applies the revision of the xlink target's root to the xlink node through
        /// SetHeadXlinkRooRevision.
        /// </summary>
        public void UpdateXlinkRootRevision(ConfigurationTreeNode node, RevisionInfo revInfo)
        {
            node.SetHeadXlinkRooRevision(revInfo);
        }

        public void AddChild(ConfigurationTreeNode node, ConfigurationTreeNode child)
        {
            node.AddChild(child);
        }

        /// <summary>
        /// The target tree is loaded with the mount stored on the xlink node itself, so the mountId
        /// argument does not take part in the lookup.
        /// </summary>
        public MountTreeContent<ConfigurationTreeNode> GetTargetContent(WorkspaceInfo wkInfo, ConfigurationTreeNode xlinkNode, MountPointId mountId, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            return TargetTreeLoader.GetTargetConfigurationTree(wkInfo, xlinkNode.Mount, repInfo, csetId, rootCmPath);
        }
    }
}
