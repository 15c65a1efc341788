/*
 * Handles an xlink whose target cannot be resolved, without fetching any content. The node keeps
 * the workspace's current revision info, or gets a placeholder revision when it has none. It is
 * then written into the workspace tree, and it and all its descendants are marked visited.
 * IsUnresolvedXlink lets the caller choose this path for a tree node.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.Update
{
    internal class UnresolvedXlinkUpdater
    {
        internal UnresolvedXlinkUpdater(UpdateCommonData updData)
        {
            mUpdateData = updData;
        }

        internal static bool IsUnresolvedXlink(TreeNode node)
        {
            if (!XlinkTreeNode.IsXlinkNode(node))
                return false;

            return ClientXlink.IsUnresolvedClientXlink(XlinkTreeNode.GetXlink(node));
        }

        internal void UpdateUnresolvedXlink(UpdateNode node)
        {
            DoUpdateUnresolvedNode(node);
            MarkUnresolvedContentAsVisited(node);
        }

        void DoUpdateUnresolvedNode(UpdateNode node)
        {
            // Copying the workspace revision onto the tree node keeps the existing entry as it is.
            if (node.WkNode != null)
                node.TreeNode.RevInfo = node.WkNode.RevInfo;

            // The placeholder has no real revision: its ids, branch and changeset are -1, it is
            // not checked out, and it is owned by the current user and stamped with the current
            // UTC time.
            if (node.TreeNode.RevInfo == null)
            {
                node.TreeNode.RevInfo = new RevisionInfo();
                node.TreeNode.RevInfo.Id = -1;
                node.TreeNode.RevInfo.ParentId = -1;
                node.TreeNode.RevInfo.BranchId = -1;
                node.TreeNode.RevInfo.Owner = UserInfo.Get().GetCurrentSEID();
                node.TreeNode.RevInfo.CheckedOut = false;
                node.TreeNode.RevInfo.Changeset = -1;
                node.TreeNode.RevInfo.UtcTimeStamp = DateTime.UtcNow;
            }

            node.WkNode = mUpdateData.WkTree.UpdateWorkspaceNode(node, null);
        }

        void MarkUnresolvedContentAsVisited(UpdateNode node)
        {
            // A queue walks the whole subtree below the written node breadth first, without
            // recursion; nodes with null Children end their branch.
            Queue<WorkspaceTreeNode> queue = new Queue<WorkspaceTreeNode>();
            queue.Enqueue(node.WkNode);

            while (queue.Count > 0)
            {
                WorkspaceTreeNode wkNode = queue.Dequeue();
                wkNode.bVisited = true;

                if (wkNode.Children == null)
                    continue;

                foreach (WorkspaceTreeNode child in wkNode.Children)
                    queue.Enqueue(child);
            }
        }

        UpdateCommonData mUpdateData;
    }
}
