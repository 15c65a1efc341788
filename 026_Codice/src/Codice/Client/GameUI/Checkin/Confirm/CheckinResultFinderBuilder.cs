/*
 * Turns the tree returned by a server checkin into an `IResultFinder` that maps local items to
 * their new revisions, permissions and xlinks. A breadth-first walk of the result tree records
 * entries for items the changes finder reports as changed. Entries for moved files that were not
 * checked out are then dropped. A separate step looks up each added node by path and rekeys its
 * entry from the server item id to the local one. Callers can run both steps through
 * `BuildFinder`, or run them apart to keep the list of added nodes.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Common.Xlinks;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin.Confirm
{
    public static class CheckinResultFinderBuilder
    {
        /// <summary>
        /// Gives the same result as calling `BuildFinderWithoutAddedTranslation` and then
        /// `TranslateAddedNodes`, but discards the list of added nodes.
        /// </summary>
        public static IResultFinder BuildFinder(
            MountPoint mount,
            TreeNode resultCiTree,
            TreeChangedNode headChgTree,
            IXlinkResolver xlinkResolver,
            IChangesFinder chgFinder)
        {
            IResultFinder finder = BuildFinderWithoutAddedTranslation(
                mount, resultCiTree, headChgTree, xlinkResolver, chgFinder);

            TranslateAddedNodes(resultCiTree, headChgTree, finder);
            return finder;
        }

        public static List<TreeChangedNode> GetAddedNodes(TreeChangedNode headChgTree)
        {
            return GetChangedNodesBasedOnStatus(headChgTree, TreeNodeStatus.Added);
        }

        internal static IResultFinder BuildFinderWithoutAddedTranslation(
            MountPoint mount,
            TreeNode resultCiTree,
            TreeChangedNode headChgTree,
            IXlinkResolver xlinkResolver,
            IChangesFinder chgFinder)
        {
            IResultFinder finder = new ResultFinder();

            // With no result tree there is nothing to map, so callers get an empty finder and the
            // head tree is not read.
            if (resultCiTree == null)
                return finder;

            FillCiResultTree(mount, resultCiTree, xlinkResolver, finder, chgFinder);

            List<TreeChangedNode> movedDstChgs = GetChangedNodesBasedOnStatus(
                headChgTree, TreeNodeStatus.MovedDst);

            // Moved files that were not checked out have their revision and permission entries
            // removed. For example, a file moved but not edited ends up with no entry, so later
            // lookups for it return nothing. Directories and checked-out items keep their entries.
            foreach (TreeChangedNode chg in movedDstChgs)
            {
                if (chg.CheckedOut || chg.IsDirectory())
                    continue;

                finder.RemoveResultRevision(chg.RevInfo.ItemId);
                finder.RemoveResultFsProtection(chg.RevInfo.ItemId);
            }
            return finder;
        }

        /// <summary>
        /// Returns the added nodes it processed, so that the caller can later save the new
        /// directories among them.
        /// </summary>
        internal static List<TreeChangedNode> TranslateAddedNodes(
            TreeNode resultCiTree, TreeChangedNode headChgTree, IResultFinder finder)
        {
            List<TreeChangedNode> addedNodes = GetAddedNodes(headChgTree);

            foreach (TreeChangedNode addedChg in addedNodes)
                TranslateAddedItemId(addedChg, resultCiTree, finder);

            return addedNodes;
        }

        static void TranslateAddedItemId(
            TreeChangedNode addedChg, TreeNode resultCiTree, IResultFinder finder)
        {
            string path = addedChg.GetCmPath();

            TreeNode ciTreeNode = TreeWalker.GetNodeForPath(path, resultCiTree);

            // Every added node must be found at the same path in the result tree; if one is
            // missing, the whole build fails.
            if (ciTreeNode == null)
                throw new System.NotSupportedException(
                    string.Format("The result node cannot be found for {0}", path));

            // An entry may exist under the server item id, and it is removed so the result is
            // keyed only by the local item id. Permissions are rekeyed the same way.
            finder.RemoveResultRevision(
                ciTreeNode.RevInfo.ItemId);

            finder.UpdateResultRevision(
                addedChg.RevInfo.ItemId,
                ciTreeNode.RevInfo);

            finder.RemoveResultFsProtection(ciTreeNode.RevInfo.ItemId);
            finder.UpdateResultFsProtection(
                addedChg.RevInfo.ItemId, ciTreeNode.ItemFSProtection);
        }

        static List<TreeChangedNode> GetChangedNodesBasedOnStatus(
            TreeChangedNode headChgTree,
            TreeNodeStatus targetStatus)
        {
            List<TreeChangedNode> chgNodes = new List<TreeChangedNode>();

            if (headChgTree == null)
                return chgNodes;

            Queue<TreeChangedNode> nodesToBeProcessed = new Queue<TreeChangedNode>();
            nodesToBeProcessed.Enqueue(headChgTree);

            while (nodesToBeProcessed.Count > 0)
            {
                TreeChangedNode node = nodesToBeProcessed.Dequeue();

                // The walk skips xlinked nodes and their whole subtree, because the `continue`
                // comes before their children are queued. If the root itself is xlinked, the
                // result is empty.
                if (node.Xlinked)
                    continue;

                if (node.Status == targetStatus)
                    chgNodes.Add(node);

                if (!node.HasChildren)
                    continue;

                foreach (TreeChangedNode child in node.Children)
                    nodesToBeProcessed.Enqueue(child);
            }
            return chgNodes;
        }

        static void FillCiResultTree(
            MountPoint mount,
            TreeNode resultCiTree,
            IXlinkResolver xlinkResolver,
            IResultFinder finder,
            IChangesFinder chgFinder)
        {
            Queue<TreeNode> nodesToBeProcessed = new Queue<TreeNode>();
            nodesToBeProcessed.Enqueue(resultCiTree);

            while (nodesToBeProcessed.Count > 0)
            {
                TreeNode node = nodesToBeProcessed.Dequeue();

                // Entries are recorded only for items that the changes finder reports as changed
                // in this mount, so unchanged items in the result tree are ignored.
                if (node.RevInfo != null
                    && chgFinder.IsItemChanged(mount.Id, node.RevInfo.ItemId))
                {
                    finder.UpdateResultRevision(node.RevInfo.ItemId, node.RevInfo);
                    finder.UpdateResultFsProtection(node.RevInfo.ItemId, node.ItemFSProtection);
                }

                // Xlinks are stored by GUID as client xlinks, converted against the mount's
                // repository spec, and they get their own permission entry.
                if (XlinkTreeNode.IsXlinkNode(node)
                    && chgFinder.IsItemChanged(mount.Id, node.ItemId))
                {
                    Xlink xlink = XlinkTreeNode.GetXlink(node);

                    finder.UpdateXlinkResult(
                        xlink.GUID,
                        xlinkResolver.ConvertXlinkToClientXlink(xlink, mount.RepSpec));
                    finder.UpdateXlinkResultFsProtection(
                        xlink.GUID, node.ItemFSProtection);
                }

                if (!node.HasChildren)
                    continue;

                foreach (TreeNode child in node.Children)
                    nodesToBeProcessed.Enqueue(child);
            }
        }
    }
}
