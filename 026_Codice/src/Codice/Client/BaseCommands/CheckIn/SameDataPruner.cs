/*
 * Detaches the given same-data nodes from a changed tree, then climbs upward, removing parents
 * that have nothing left to check in. Both methods return true as soon as the root itself turns
 * out to be listed or removable, and false otherwise.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.CheckIn
{
    internal static class SameDataPruner
    {
        internal static bool PruneSameDataNodes(
            TreeChangedNode changedTree,
            IList<TreeChangedNode> sameDataNodes)
        {
            Queue<TreeChangedNode> parentsToClean = new Queue<TreeChangedNode>();

            foreach (TreeChangedNode node in sameDataNodes)
            {
                // Returns at once when the root is listed, and removals already made for earlier
                // entries stay in effect.
                if (node == changedTree)
                    return true;

                TreeChangedNode parent = node.Parent;

                if (parent == null)
                    continue;

                parent.RemoveChild(node);

                // Each parent is queued once, even when several of its children are removed.
                if (parentsToClean.Contains(parent))
                    continue;

                parentsToClean.Enqueue(parent);
            }

            return PruneUnneededStructureNodes(changedTree, parentsToClean);
        }

        internal static bool PruneUnneededStructureNodes(
            TreeChangedNode changedTree,
            Queue<TreeChangedNode> parentsToClean)
        {
            while (parentsToClean.Count > 0)
            {
                TreeChangedNode node = parentsToClean.Dequeue();

                // A queued node stays if it is not Normal, still has children, or has
                // IsReplacedFsProtection set, and in that case its ancestors are not queued from
                // it.
                if (IsNodeNeeded(node))
                    continue;

                mLog.DebugFormat("The node {0} is not needed", node.Name);

                // The root is never detached from anything. Its being unneeded is reported by
                // returning true instead.
                if (node == changedTree)
                    return true;

                TreeChangedNode parent = node.Parent;

                if (parent == null)
                    continue;

                // Removing this node can leave its parent childless, so the parent is queued to be
                // checked in turn, which makes pruning climb toward the root.
                parent.RemoveChild(node);

                if (parentsToClean.Contains(parent))
                    continue;

                parentsToClean.Enqueue(parent);
            }

            return false;
        }

        static bool IsNodeNeeded(TreeChangedNode node)
        {
            if (!node.Normal)
                return true;

            if (node.HasChildren)
                return true;

            return node.IsReplacedFsProtection;
        }

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
