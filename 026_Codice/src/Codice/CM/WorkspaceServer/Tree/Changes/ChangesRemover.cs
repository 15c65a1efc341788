/*
 * Removes from a workspace changed tree the changes a checkin has just committed, walking the
 * checkin changed tree and its result tree alongside it. RemoveChanges finds the workspace node
 * for the base path and recurses children before parents. Each workspace node is then dropped,
 * kept as it is, or passed through ProcessCheckoutIfNeeded to take the committed revision. Move
 * transformer rules for the mount send matching items to their destination path. For a checkin
 * rooted at "/", a cleaner then prunes the tree, and IsCleanAllNeeded reports whether nothing is
 * left worth keeping. ChangesRemoverChecker raises the argument exceptions used when the trees do
 * not line up.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Client.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.Changes
{
    public class ChangesRemover
    {
        /// <summary>
        /// With no rules and no mount, BuildForMount returns an empty index, so no item is ever
        /// redirected by a move rule.
        /// </summary>
        public ChangesRemover(TreeChangedNode changedTree) :
            this(changedTree, null, null)
        {
        }

        public ChangesRemover(
            TreeChangedNode changedTree,
            IList<ExtendedTransformerRule> rules,
            MountPointId mountId)
        {
            mTreeChangedNode = changedTree;
            // Only rules whose MountId equals mountId are indexed, keyed by item id.
            mRulesCache = TransformerRuleCache.BuildForMount(rules, mountId);
        }

        internal void RemoveChanges(
            string cmBasePath,
            TreeChangedNode ciChanges,
            TreeNode result)
        {
            // Reset on every call so a flag from an earlier call does not carry over; only the
            // walk or the cleanup below can set it again.
            mbCleanAll = false;

            // The top call passes true, so the base node itself, if left without children, is
            // refreshed rather than detached from its parent.
            RemoveChangesFromTree(
                GetNodeForPath(cmBasePath), ciChanges, result, true);

            // Cleanup runs only for a checkin of the whole tree; for a subpath, mbCleanAll can
            // only have been set by the walk reaching a parentless node.
            if (!cmBasePath.Equals("/"))
                return;

            CleanUselessNodes(mTreeChangedNode);
        }

        /// <summary>
        /// Meaningful only after RemoveChanges; true when the workspace root ended up leafless or
        /// the cleaned tree has no children and is not checked out.
        /// </summary>
        internal bool IsCleanAllNeeded()
        {
            return mbCleanAll;
        }

        /// <summary>
        /// Post-order: children are processed first, so a workspace directory's HasChildren already
        /// reflects what is left. Example: if /a holds only a committed /a/f, f is removed first,
        /// /a becomes leafless and is removed too unless it is the base node.
        /// </summary>
        void RemoveChangesFromTree(
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode,
            bool bIsRootChange)
        {
            // Throws if the checkin node is null, or if the workspace node is null while the
            // checkin node is not marked as a transformed missing parent.
            ChangesRemoverChecker.CheckNotNullChangedNodes(
                wkChangedNode, ciChangedNode, ciResultNode);

            if (ciChangedNode.HasChildren)
            {
                foreach (TreeChangedNode ciChangedChild in ciChangedNode.Children)
                {
                    RemoveChangesFromTree(
                        GetWorkspaceChangedChild(wkChangedNode, ciChangedChild),
                        ciChangedChild,
                        GetResultChild(ciResultNode, ciChangedChild),
                        false);
                }
            }

            // A null workspace node only gets past the checker in the transformed missing parent
            // case, and then there is nothing to update.
            if (IsMissingTransformedNodeParent(wkChangedNode))
                return;

            if (!wkChangedNode.HasChildren)
            {
                // A parentless node is the tree root; an emptied root means the whole change tree
                // is empty, so the flag is set instead of removing it.
                if (wkChangedNode.Parent == null)
                {
                    mbCleanAll = true;
                    return;
                }

                // A leaf below the base node had its change fully checked in, so it leaves the
                // workspace tree.
                if (!bIsRootChange)
                {
                    wkChangedNode.Parent.RemoveChild(wkChangedNode);
                    return;
                }

                ProcessCheckoutIfNeeded(wkChangedNode, ciResultNode);
                return;
            }

            // Deleted and move-source nodes that still have children are kept unchanged;
            // GetResultChild gives them no result node, and the checker throws if one appears.
            if (IsMoveSourceOrDelete(wkChangedNode))
            {
                ChangesRemoverChecker.CheckNullResultNode(
                    wkChangedNode, ciChangedNode, ciResultNode);
                return;
            }

            // A directory that keeps pending children but has no result node is left with its
            // current revision.
            if (ciResultNode == null)
                return;

            ProcessCheckoutIfNeeded(wkChangedNode, ciResultNode);
        }

        /// <summary>
        /// NeedCheckout is read before ConvertToNormal and written back afterwards. When a checkout
        /// is needed, the result node's revision is replaced by a checkout revision on the same
        /// branch.
        /// </summary>
        void ProcessCheckoutIfNeeded(
            TreeChangedNode wkChangedNode, TreeNode resultNode)
        {
            bool bIsCheckout = TreeChangedNodeOperations.NeedCheckout(wkChangedNode);

            // The local variable is rebound to the node ConvertToNormal returns, so the updates
            // below go to that node.
            wkChangedNode = TreeChangedNodeOperations.ConvertToNormal(
                wkChangedNode, wkChangedNode.Parent);

            wkChangedNode.UpdateRevisionInfo(resultNode.RevInfo);
            wkChangedNode.CheckedOut = bIsCheckout;

            if (!bIsCheckout)
                return;

            resultNode.UpdateRevisionInfo(
                TreeOperations.CheckoutRevision(
                    resultNode.RevInfo, resultNode.RevInfo.BranchId));
        }

        /// <summary>
        /// The cleaner is created on first use and reused across calls.
        /// </summary>
        void CleanUselessNodes(TreeChangedNode changesTree)
        {
            // Nothing to clean when the walk already found the tree empty.
            if (mbCleanAll)
                return;

            if (mCleaner == null)
                mCleaner = new ChangedTreeCleaner();

            mCleaner.Clean(changesTree);

            //if the checkin will not do anything, clean all

            if (changesTree.CheckedOut) return;
            if (changesTree.HasChildren) return;

            mbCleanAll = true;
        }

        /// <summary>
        /// Returns null for deleted or move-source nodes and below a null or leaf result parent, so
        /// a missing result propagates as null down the recursion.
        /// </summary>
        TreeNode GetResultChild(TreeNode parent, TreeChangedNode node)
        {
            if (node.Deleted || node.MovedSrc)
                return null;

            if (parent == null || !parent.HasChildren)
                return null;

            return parent.GetChildByName(node.Name);
        }

        bool IsMoveSourceOrDelete(TreeChangedNode wkChangedNode)
        {
            return wkChangedNode.Deleted || wkChangedNode.MovedSrc;
        }

        bool IsMissingTransformedNodeParent(TreeChangedNode wkChangedNode)
        {
            return wkChangedNode == null;
        }

        /// <summary>
        /// Three cases in order: a move rule maps the item to its destination path, resolved from
        /// the tree root rather than wkNode; a writable, non-deleted xlink is matched by item id;
        /// anything else goes to TreeChangedNodeFinder.
        /// </summary>
        TreeChangedNode GetWorkspaceChangedChild(
            TreeChangedNode wkNode, TreeChangedNode ciChild)
        {
            TransformerMoveRule moveTransformRule;

            if (mRulesCache.TryGetMoveRule(ciChild.ItemId, out moveTransformRule))
                return GetNodeForPath(moveTransformRule.Destination);

            if (IsCheckedInXlinkTarget(ciChild))
                return GetCheckedInXlinkChangedChild(wkNode, ciChild);

            return
                TreeChangedNodeFinder.GetChildByReference(wkNode, ciChild);
        }

        bool IsCheckedInXlinkTarget(TreeChangedNode ciChild)
        {
            return ciChild.Xlinked && ciChild.Xlink.Writable && !ciChild.Deleted;
        }

        /// <summary>
        /// Only xlinked, non-deleted workspace children are considered; returns null when none has
        /// the same ItemId.
        /// </summary>
        TreeChangedNode GetCheckedInXlinkChangedChild(
            TreeChangedNode wkNode, TreeChangedNode ciChild)
        {
            foreach (TreeChangedNode wkChild in wkNode.Children)
            {
                if (!wkChild.Xlinked)
                    continue;

                if (wkChild.Deleted)
                    continue;

                if (wkChild.ItemId.Equals(ciChild.ItemId))
                    return wkChild;
            }

            return null;
        }

        /// <summary>
        /// The path is resolved from the whole workspace changed tree; the as cast yields null when
        /// the node found is not a TreeChangedNode.
        /// </summary>
        TreeChangedNode GetNodeForPath(string cmPath)
        {
            return TreeWalker.GetNodeForPath(cmPath, mTreeChangedNode) as TreeChangedNode;
        }

        /// <summary>
        /// Set when the walk or the cleanup finds nothing left to check in; read through
        /// IsCleanAllNeeded.
        /// </summary>
        bool mbCleanAll = false;
        ChangedTreeCleaner mCleaner = null;

        TreeChangedNode mTreeChangedNode;
        TransformerRuleCache mRulesCache;
    }

    static class ChangesRemoverChecker
    {
        internal static void CheckNotNullChangedNodes(
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode)
        {
            if (ciChangedNode == null)
            {
                throw BuildMissingNodeException(
                    "ciChangedNode",
                    wkChangedNode,
                    ciChangedNode,
                    ciResultNode);
            }

            // A present workspace node needs no further check.
            if (wkChangedNode != null)
                return;

            // Mirrors IsMissingTransformedNodeParent: a missing workspace node is accepted only
            // for a transformed missing parent.
            if (IsMissingParentNode(ciChangedNode))
                return;

            throw BuildMissingNodeException(
                "wkChangedNode",
                wkChangedNode,
                ciChangedNode,
                ciResultNode);
        }

        internal static void CheckNullResultNode(
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode)
        {
            if (ciResultNode == null)
                return;

            throw new System.ArgumentException(
                string.Format("The result node '{0}' (ItemId:{1}) must be null",
                    GetCmPath(wkChangedNode, ciChangedNode, ciResultNode),
                    GetItemId(wkChangedNode, ciChangedNode, ciResultNode)),
                "resultNode");
        }

        /// <summary>
        /// False when CheckinData is not a ClientCheckinItemData.
        /// </summary>
        static bool IsMissingParentNode(TreeChangedNode node)
        {
            ClientCheckinItemData itemData = node.CheckinData as ClientCheckinItemData;

            if (itemData == null)
                return false;

            return itemData.bIsTrasnsformedMissingParent;
        }

        /// <summary>
        /// The "wk:" or "ci:" prefix tells which tree the path came from; empty when both nodes are
        /// null.
        /// </summary>
        static string GetCmPath(
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode)
        {
            if (wkChangedNode != null)
                return "wk:" + wkChangedNode.GetCmPath();

            if (ciChangedNode == null)
                return string.Empty;

            return "ci:" + ciChangedNode.GetCmPath();
        }

        /// <summary>
        /// Reports the first non-null node's ItemId in the order workspace, checkin, result; an
        /// empty string when all are null.
        /// </summary>
        static object GetItemId(
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode)
        {
            if (wkChangedNode != null)
                return wkChangedNode.ItemId;

            if (ciChangedNode != null)
                return ciChangedNode.ItemId;

            if (ciResultNode == null)
                return string.Empty;

            return ciResultNode.ItemId;
        }

        /// <summary>
        /// Throws the ArgumentNullException itself, with nodeType as the parameter name, instead of
        /// returning it.
        /// </summary>
        static System.Exception BuildMissingNodeException(
            string nodeType, 
            TreeChangedNode wkChangedNode,
            TreeChangedNode ciChangedNode,
            TreeNode ciResultNode)
        {
            throw new System.ArgumentNullException(nodeType,
                string.Format("The changed node '{0}' (ItemId:{1}) cannot be null",
                    GetCmPath(wkChangedNode, ciChangedNode, ciResultNode),
                    GetItemId(wkChangedNode, ciChangedNode, ciResultNode)));
        }
    }
}
