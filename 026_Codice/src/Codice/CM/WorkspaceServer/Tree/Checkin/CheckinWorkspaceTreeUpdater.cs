/*
 * After a checkin, copies the committed result into the cached workspace tree. The walk starts at
 * the workspace node for the checkin's base path and follows the result tree. Each result node is
 * paired with a workspace node (found by name, or by a move rule's destination) and a changed
 * node, and revision, file protection and local file info are updated. Xlink children are updated
 * in place and not descended into. Every updated workspace node is added to a list that is
 * returned.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.Checkin
{
    internal class CheckinWorkspaceTreeUpdater
    {
        internal CheckinWorkspaceTreeUpdater(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mWkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
        }

        /// <summary>
        /// The repository spec and mount rules are set here on each call, before the walk that
        /// reads them.
        /// </summary>
        internal WorkspaceTreeNode[] UpdateCheckedInWorkspaceTree(
            CheckinOperationData ciData, TreeNode ciResultTree)
        {
            WorkspaceTreeNode wkNode = mWkTree.UnsafeGetInternalNode(
                ciData.WorkspaceBasePath);

            mRepSpec = ciData.Mount.RepSpec;
            mRules = TransformerRuleCache.BuildForMount(
                mWkTree.UnsafeGetTransformerRules(), ciData.Mount.Id);

            CheckinNodes nodes = new CheckinNodes(ciResultTree, wkNode, ciData.ChangedTree);
            BrowseAndUpdateWorspaceTree(nodes);
            return mUpdatedNodes.ToArray();
        }

        /// <summary>
        /// A null result ends this branch quietly, but a result without a matching changed node
        /// throws.
        /// </summary>
        void BrowseAndUpdateWorspaceTree(CheckinNodes nodes)
        {
            if (nodes.Result == null)
                return;

            if (nodes.Changed == null)
                throw BuildMissingChangedException(nodes);

            // The revision info is passed through the shared revision info cache's Add, and its
            // return value is stored on the workspace node.
            WorkspaceTreeNode.Update.UpdateRevisionFsProtAndLocalInfo(
                nodes.WkNode, 
                TreeRevisionInfoCacheFactory.Get().Add(nodes.WkNode.RepSpec, nodes.Result.RevInfo),
                GetLocalInfo(nodes), nodes.Result.ItemFSProtection);
            mUpdatedNodes.Add(nodes.WkNode);

            if (!nodes.Result.HasChildren)
                return;

            // All child triples are gathered before recursing, so Clear can drop this level's
            // finder caches before descending.
            List<CheckinNodes> checkinNodes = new List<CheckinNodes>();

            foreach (TreeNode child in nodes.Result.Children)
            {
                WorkspaceTreeNode wkNode = GetWorkspaceChild(child, nodes);

                // Xlink workspace children are updated by HandleXlink and not recursed into.
                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
                {
                    HandleXlink(nodes.WkNode, nodes.Changed, child);
                    continue;
                }

                TreeChangedNode changedNode = nodes.FindChangedChild(child);
                checkinNodes.Add(new CheckinNodes(child, wkNode, changedNode));
            }

            nodes.Clear();

            foreach (CheckinNodes childNodes in checkinNodes)
            {
                BrowseAndUpdateWorspaceTree(childNodes);
            }
        }

        /// <summary>
        /// Skips result children that are not xlink nodes. Copies the changeset GUID, resolves the
        /// changeset id against the checkin repository and updates the protection. The revision is
        /// updated only when the changed child is xlinked and the result has revision info.
        /// </summary>
        void HandleXlink(
            WorkspaceTreeNode wkNode, TreeChangedNode changedNode, TreeNode child)
        {
            if (!XlinkTreeNode.IsXlinkNode(child))
                return;

            Xlink checkinXlink = XlinkTreeNode.GetXlink(child);

            XlinkWorkspaceTreeNode wkXlink =
                ChildByNameFinder.FindChildByName(child.Name, wkNode)
                    as XlinkWorkspaceTreeNode;

            CmAssert.CheckNull(wkXlink,
                "It can't update the wktree node");

            wkXlink.Xlink.ChangesetGuid = checkinXlink.ChangesetGuid;
            wkXlink.Xlink.ChangesetId = XlinkResolver.Get().GetChangesetId(
                checkinXlink, mRepSpec);

            WorkspaceTreeNode.Update.UpdateItemFsProtection(
                wkXlink, child.ItemFSProtection);

            ChangedNode changedChild = changedNode.GetChildByName(child.Name) 
                as ChangedNode;

            // Only update the ri if the xlink has been checked out (i.e. has local changes)
            if (!changedChild.Xlinked)
                return;

            if (child.RevInfo == null)
                return;

            WorkspaceTreeNode.Update.UpdateRevisionInfo(
                wkXlink,
                TreeRevisionInfoCacheFactory.Get().Add(wkXlink.RepSpec, child.RevInfo));
        }

        /// <summary>
        /// Directories, items without ClientCheckinItemData and items with zero ticks keep their
        /// current local info. Otherwise the timestamp is built from the stored UTC ticks, and size
        /// and hash come from the checkin data unless the revision is unchanged.
        /// </summary>
        FileLocalInfo GetLocalInfo(CheckinNodes nodes)
        {
            if (nodes.Changed.IsDirectory())
                return nodes.WkNode.LocalInfo;

            ClientCheckinItemData itemData = nodes.Changed.CheckinData 
                as ClientCheckinItemData;
            if (itemData == null)
                return nodes.WkNode.LocalInfo;

            if (itemData.UtcLocalFileTimeTicks == 0)
                return nodes.WkNode.LocalInfo;

            System.DateTime localLastModifiedTime = new System.DateTime(
                (long)itemData.UtcLocalFileTimeTicks);

            if (HasSameContent(nodes))
                // If they have the same content don't update the file size and hash
                return new FileLocalInfo(
                    localLastModifiedTime,
                    nodes.WkNode.LocalInfo.Size,
                    nodes.WkNode.LocalInfo.Hash);

            return new FileLocalInfo(
                localLastModifiedTime, itemData.Size, itemData.Hash);
        }

        /// <summary>
        /// Equal revision ids mean the checkin produced no new revision for this item.
        /// </summary>
        static bool HasSameContent(CheckinNodes nodes)
        {
            return nodes.Changed.RevInfo.Id == nodes.Result.RevInfo.Id;
        }

        /// <summary>
        /// Without a move rule, the child is found by name under the current workspace node. With
        /// one, it is found by the destination path across the whole workspace tree. Either miss
        /// throws, reporting the parent result's ItemId.
        /// </summary>
        WorkspaceTreeNode GetWorkspaceChild(TreeNode child, CheckinNodes nodes)
        {
            WorkspaceTreeNode wkChild = null;

            TransformerMoveRule moveTransformRule = null;

            if (!mRules.TryGetMoveRule(child.ItemId, out moveTransformRule))
            {
                wkChild = nodes.FindWkChild(child.Name);
                if (wkChild != null)
                    return wkChild;

                throw BuildMissingNodeException("wk", 
                    GetWorkspaceNodePath(nodes.WkNode), nodes.Result.ItemId);
            }

            wkChild = mWkTree.UnsafeGetInternalNodeFromCmPath(moveTransformRule.Destination);
            if (wkChild != null)
                return wkChild;

            throw BuildMissingNodeException("wk", 
                GetWorkspacePath(moveTransformRule.Destination), nodes.Result.ItemId);
        }

        string GetWorkspaceNodePath(WorkspaceTreeNode node)
        {
            return WorkspaceNodeOperations.GetPath(
                node, mWkInfo.ClientPath, System.IO.Path.DirectorySeparatorChar);
        }

        System.Exception BuildMissingChangedException(CheckinNodes nodes)
        {
            string wkPath = GetWorkspaceNodePath(nodes.WkNode);

            return BuildMissingNodeException("changed", wkPath, nodes.Result.ItemId);
        }

        /// <summary>
        /// Example: nodeType "wk" gives parameter name "wkNode" and a message starting "The wk
        /// node".
        /// </summary>
        System.Exception BuildMissingNodeException(
            string nodeType, string path, object itemId)
        {
            return new System.ArgumentNullException(nodeType + "Node",
                    string.Format("The {0} node '{1}' (ItemId:{2}) cannot be null",
                        nodeType, path, itemId));
        }

        string GetWorkspacePath(string cmpath)
        {
            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmpath, System.IO.Path.DirectorySeparatorChar);
        }

        WorkspaceInfo mWkInfo;
        RepositorySpec mRepSpec;
        WorkspaceTree mWkTree;
        TransformerRuleCache mRules;

        /// <summary>
        /// Collects each workspace node updated by the walk; it is not cleared between calls.
        /// </summary>
        List<WorkspaceTreeNode> mUpdatedNodes = new List<WorkspaceTreeNode>();
    }
}
