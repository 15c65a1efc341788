/*
 * Removes the changes listed in IgnoredChanges from a changed tree in place. It returns the
 * resulting root, or null when nothing remains. Filter walks the tree breadth-first. Each ignored
 * node is either removed or, if it still has children that must stay, reset to a plain structure
 * node by ConvertToStructureNode. PruneUnnededStructureNodes then climbs toward the root, removing
 * parents left as childless structure nodes. Moves are handled from their destination node, and
 * both halves are dealt with together. A move whose source sits under a deleted directory also
 * drops that deletion and records an ItemError for it.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.GameUI.Checkin.TreeOperations;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.Client.GameUI.Checkin
{
    public static class IgnoredChangesFilter
    {
        public static TreeChangedNode Filter(
            TreeChangedNode chgTree,
            IgnoredChanges ignoredChanges,
            List<ItemError> ignoredErrors)
        {
            // With an empty set the tree is returned untouched, even when it is null.
            if (ignoredChanges.IsEmpty)
                return chgTree;

            if (chgTree == null)
                return null;

            // An ignored root keeps only its structure role; its own change is reset.
            if (ignoredChanges.IsIgnored(chgTree))
            {
                // After the reset, the root survives only if it still has children.
                ConvertToStructureNode(chgTree);
                if (PruneUnnededStructureNodes(chgTree, chgTree) == null)
                    return null;
            }

            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();

            queue.Enqueue(chgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode chg = queue.Dequeue();

                // Move sources are skipped here; each move pair is handled from its destination
                // node in FilterIgnoredMoved.
                if (!chg.MovedSrc && ignoredChanges.IsIgnored(chg))
                    chgTree = FilterIgnoredChange(chg, chgTree, ignoredChanges, ignoredErrors);

                // A removal can prune all the way up and empty the whole tree.
                if (chgTree == null)
                    return null;

                // Children of deleted nodes are not visited. Nodes that were removed have no
                // children left to enqueue.
                if (!chg.HasChildren || chg.Deleted)
                    continue;

                foreach (TreeChangedNode childChg in chg.Children)
                    queue.Enqueue(childChg);
            }

            return chgTree;
        }

        static TreeChangedNode FilterIgnoredChange(
            TreeChangedNode chg,
            TreeChangedNode chgTree,
            IgnoredChanges ignoredChanges,
            List<ItemError> ignoredErrors)
        {
            // The root never goes through this path; Filter handles it separately.
            if (chg.Parent == null)
                return chgTree;

            if (chg.Moved)
                return FilterIgnoredMoved((TreeMovedNode)chg, chgTree, ignoredChanges, ignoredErrors);

            // Delete has priority
            if (chg.Added)
            {
                // Moves whose destination lies inside the added directory are resolved first.
                // Otherwise ClearChildren would drop the destination and leave its source in the
                // tree.
                FilterMovedInsideDiscardedAdded(chg, chgTree, ignoredChanges, ignoredErrors);
                chg.ClearChildren();
            }

            // A leaf is removed. A node with children stays as a structure node so its children
            // keep their place.
            if (!chg.HasChildren)
                return RemoveNode(chg, chgTree);

            ConvertToStructureNode(chg);

            return PruneUnnededStructureNodes(chg, chgTree);
        }

        static TreeChangedNode FilterIgnoredMoved(
            TreeMovedNode dstMv,
            TreeChangedNode chgTree,
            IgnoredChanges ignoredChanges,
            List<ItemError> ignoredErrors)
        {
            if (dstMv.Parent == null)
                return chgTree;

            TreeMovedNode srcMv = dstMv.GetSource();

            TreeChangedNode parent = srcMv.Parent;

            // The source lies under a deleted directory, so the move cannot be dropped without
            // also dealing with that deletion.
            if (parent.Deleted)
            {
                TreeChangedNode deletedChg = GetTopDeletedParent(parent);

                // The deletion is already ignored, so removing both halves of the move is enough.
                if (ignoredChanges.IsIgnored(deletedChg))
                {
                    chgTree = RemoveNode(srcMv, chgTree);
                    return RemoveNode(dstMv, chgTree);
                }

                // Otherwise the topmost deleted directory becomes ignored too, with an error
                // naming it, the move source and the move destination. It is then filtered like
                // any other ignored change.
                ignoredChanges.AddIgnoredItem(
                    TreeChangedMountPointResolver.GetMountPointId(deletedChg), deletedChg.ItemId);

                ignoredErrors.Add(new ItemError(
                    deletedChg.GetCmPath(), new CmClientException(
                        "DISCARDED_DELETED_WITH_DISCARDED_MOVED",
                        deletedChg.GetCmPath(),
                        srcMv.GetCmPath(),
                        dstMv.GetCmPath())));

                RemoveNode(srcMv, chgTree);
                RemoveNode(dstMv, chgTree);

                return FilterIgnoredChange(deletedChg, chgTree, ignoredChanges, ignoredErrors);
            }

            if (!dstMv.HasChildren)
            {   // a moved must have children even if they were deleted
                RemoveNode(srcMv, chgTree);
                return RemoveNode(dstMv, chgTree);
            }
           
            // The destination still holds changes. So it is detached, the source is removed, and
            // the destination, renamed to the source's name, is re-added as a normal structure
            // node under the source's parent. Its contents are kept at the original location.
            RemoveNode(dstMv, chgTree);

            srcMv.Parent.RemoveChild(srcMv);
            dstMv.Name = srcMv.Name;

            TreeChangedNode convertedMv =
                TreeMovedNodeConverter.ConvertMovedToNormalChangedNode(dstMv);

            ConvertToStructureNode(convertedMv);
            parent.AddChild(convertedMv);

            return chgTree;
        }

        static void FilterMovedInsideDiscardedAdded(
            TreeChangedNode chg,
            TreeChangedNode chgTree,
            IgnoredChanges ignoredChanges,
            List<ItemError> ignoredErrors)
        {
            // Only the moves closest to chg are found, because the search does not descend into
            // moved nodes.
            List<TreeMovedNode> movedNodesInside = FindMovedInsideChange(chg);

            if (movedNodesInside.Count == 0)
                return;

            foreach(TreeMovedNode dstMv in movedNodesInside)
                FilterIgnoredMoved(dstMv, chgTree, ignoredChanges, ignoredErrors);
        }

        /// <summary>
        /// Breadth-first search that does not enter moved nodes or childless nodes; it returns an
        /// empty list for a leaf.
        /// </summary>
        static List<TreeMovedNode> FindMovedInsideChange(TreeChangedNode chg)
        {
            List<TreeMovedNode> movedNodes = new List<TreeMovedNode>();

            if (!chg.HasChildren)
                return movedNodes;

            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();

            queue.Enqueue(chg);

            while (queue.Count > 0)
            {
                TreeChangedNode chgAux = queue.Dequeue();

                foreach(TreeChangedNode childChg in chgAux.Children)
                {
                    if (childChg.Moved)
                    {
                        movedNodes.Add((TreeMovedNode)childChg);
                        continue;
                    }

                    if (!childChg.HasChildren)
                        continue;

                    queue.Enqueue(childChg);
                }
            }

            return movedNodes;
        }

        static TreeChangedNode GetTopDeletedParent(TreeChangedNode deletedChg)
        {
            // For example, with /a and /a/b both deleted and the source under /a/b, the loop
            // climbs from /a/b and returns /a.
            while(deletedChg.Parent.Deleted)
                deletedChg = deletedChg.Parent;

            return deletedChg;
        }

        /// <summary>
        /// A node without a parent (the root) cannot be removed this way, and the tree is returned
        /// unchanged.
        /// </summary>
        static TreeChangedNode RemoveNode(TreeChangedNode chg, TreeChangedNode chgTree)
        {
            TreeChangedNode parent = chg.Parent;

            if (parent == null)
                return chgTree;

            parent.RemoveChild(chg);
            return PruneUnnededStructureNodes(parent, chgTree);
        }

        static void ConvertToStructureNode(TreeChangedNode chg)
        {
            // A replaced node takes back its previous revision info and loses the replaced mark.
            if (chg.Replaced)
            {
                chg.UpdateRevisionInfo(chg.ReplacedRevInfo);
                chg.SetAsReplaced(null);
            }

            // -1 and empty values wipe the protection, hash and size, so the node no longer
            // carries a content change of its own.
            chg.ItemFSProtection = -1;
            chg.CheckedOut = false;
            chg.Status = TreeNodeStatus.Normal;

            if (chg.CheckinData == null)
                return;
   
            chg.CheckinData.ItemFSProtection = -1;
            chg.CheckinData.Hash = string.Empty;
            chg.CheckinData.Size = -1;
        }

        static TreeChangedNode PruneUnnededStructureNodes(TreeChangedNode chg, TreeChangedNode chgTree)
        {
            // Climbs from chg, stopping at the first node that is changed or still has children.
            // For example, if b was just removed from root/a/b and a is a normal node with no
            // other children, a is removed and root is checked next. A root that is normal and
            // childless gives null.
            while (chg != null)
            {
                if ((chg.Status != TreeNodeStatus.Normal))
                    return chgTree;

                if (chg.HasChildren)
                    return chgTree;

                if (chg == chgTree)
                    return null;

                TreeChangedNode parent = chg.Parent;
                parent.RemoveChild(chg);

                chg = parent;
            }

            return chgTree;
        }
    }
}
