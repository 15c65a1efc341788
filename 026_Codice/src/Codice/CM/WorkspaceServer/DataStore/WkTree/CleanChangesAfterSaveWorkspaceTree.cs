/*
 * Clears the change flags on a workspace tree after it has been saved, walking the tree
 * breadth-first. Unchanged children are skipped together with their whole subtree, so only nodes
 * reached through changed ancestors are cleaned.
 */
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static class CleanChangesAfterSaveWorkspaceTree
    {
        internal static void Clean(WorkspaceTreeNode wkTree)
        {
            if (wkTree.Change == WorkspaceTreeNode.ChangeType.None)
                return;

            WorkspaceTreeNode.Raw.CleanChange(wkTree);

            // The root is queued only when it has children, and each child is queued after its own
            // flag has been cleared.
            if (!wkTree.HasChildren)
                return;

            Queue<WorkspaceTreeNode> pending = new Queue<WorkspaceTreeNode>();

            pending.Enqueue(wkTree);

            while (pending.Count > 0)
            {
                WorkspaceTreeNode node = pending.Dequeue();

                foreach(WorkspaceTreeNode child in node.Children)
                {
                    if (child.Change == WorkspaceTreeNode.ChangeType.None )
                        continue;

                    WorkspaceTreeNode.Raw.CleanChange(child);

                    if (!child.HasChildren)
                        continue;

                    pending.Enqueue(child);
                }
            }
        }
    }
}
