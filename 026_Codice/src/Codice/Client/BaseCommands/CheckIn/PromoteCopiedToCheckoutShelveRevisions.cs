/*
 * Runs a breadth-first pass over a changed tree that turns every copied node into a checked-out
 * shelve revision. Each copied node's revision info is replaced by a clone whose branch id is -1,
 * so CheckinTreeWalker's negative-branch test later uploads its data.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.CheckIn
{
    internal static class PromoteCopiedToCheckoutShelveRevisions
    {
        internal static void Run(TreeChangedNode chgTree)
        {
            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();
            queue.Enqueue(chgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode node = queue.Dequeue();

                if (node.Copied)
                {
                    // The clone is made first so that the -1 branch id is written to a new object,
                    // not to the revision info the node held before.
                    node.RevInfo =
                        RevisionInfoCloner.CloneRevision(node.RevInfo);

                    node.RevInfo.BranchId = -1;
                    node.CheckedOut = true;
                }

                if (!node.HasChildren)
                    continue;

                // Children of copied nodes are still visited, so copies nested at any depth are
                // promoted too.
                foreach (TreeChangedNode child in node.Children)
                    queue.Enqueue(child);
            }
        }
    }
}
