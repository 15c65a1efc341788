/*
 * Exposes plain TreeNode through INodeAdapter so that XlinksExpander can expand xlinks on the
 * workspace head tree. Xlink detection and retrieval go through XlinkTreeNode. The stored xlink is
 * cast to ClientXlink, the type TargetTreeLoader.ResolveXlinks sets on trees it builds.
 */
using System.Collections;

using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.DataStore.Trees;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    class TreeNodeAdapter : INodeAdapter<TreeNode>
    {
        public bool HasChildren(TreeNode node)
        {
            return node.HasChildren;
        }

        public IEnumerable GetChildren(TreeNode node)
        {
            return node.Children;
        }

        public bool IsXlinkNode(TreeNode node)
        {
            return XlinkTreeNode.IsXlinkNode(node);
        }

        public ClientXlink GetXlink(TreeNode node)
        {
            return (ClientXlink)XlinkTreeNode.GetXlink(node);
        }

        public RevisionInfo GetRevision(TreeNode node)
        {
            return node.RevInfo;
        }

        /// <summary>
        /// The xlink node takes the target root's revision by updating its own revision info.
        /// </summary>
        public void UpdateXlinkRootRevision(TreeNode node, RevisionInfo revInfo)
        {
            node.UpdateRevisionInfo(revInfo);
        }

        /// <summary>
        /// Grafted target children are added with AddChildWithoutChecks.
        /// </summary>
        public void AddChild(TreeNode node, TreeNode child)
        {
            node.AddChildWithoutChecks(child);
        }

        /// <summary>
        /// Target trees are looked up by mountId; the xlink node is not consulted here.
        /// </summary>
        public MountTreeContent<TreeNode> GetTargetContent(WorkspaceInfo wkInfo, TreeNode xlinkNode, MountPointId mountId, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            return TargetTreeLoader.GetTargetTree(wkInfo, mountId, repInfo, csetId, rootCmPath);
        }
    }
}
