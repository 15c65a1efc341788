/*
 * Rebuilds an item's cm path from its id. It climbs parent links in a ParentNodeCache until it
 * reaches a node with no cached parent, then joins that subtree root's cm path with the names
 * gathered on the way up. Subtree roots have no cached parent, so they are resolved by matching
 * the id against each SubtreeInfo root.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal static class ItemPathBuilder
    {
        internal static string GetItemPath(object itemId,
            IList<SubtreeInfo> subtrees, ParentNodeCache parents)
        {
            // While the cache is unbuilt, a subtree root item is answered without forcing a build;
            // the TryGetParent call below would build it.
            if (!parents.IsFilled)
            {
                SubtreeInfo subtreeForItem = GetSubtreeForRoot(itemId, subtrees);
                if (subtreeForItem != null)
                    return subtreeForItem.CmPath;
            }
            WorkspaceTreeNode parent;
            if (!parents.TryGetParent(itemId, out parent))
            {
                SubtreeInfo subtreeForItem = GetSubtreeForRoot(itemId, subtrees);
                return subtreeForItem == null ? null : subtreeForItem.CmPath;
            }
            // The cache gives only the parent, so the child is looked up among that parent's
            // children to get its name.
            WorkspaceTreeNode child = ChildSearcher.GetChildByItem(parent, itemId);
            if (child == null)
                return null;

            string path = child.Name;
            // Example: file c at a/b/c under root /src. The path starts as 'c', becomes 'b/c',
            // then 'a/b/c'. The root node has no cached parent, so it matches subtree /src and the
            // result is CombineCmPath('/src', 'a/b/c'); the root's own name is never added.
            while (parent != null)
            {
                child = parent;
                if (parents.TryGetParent(NodeItemIdResolver.GetChildItemId(child), out parent))
                    path = child.Name + "/" + path;
                else
                {
                    // The top node is matched by revision item id; if no subtree matches, the path
                    // cannot be built and null is returned.
                    SubtreeInfo subtree = GetSubtreeForRoot(
                        NodeItemIdResolver.GetRootItemId(child), subtrees);
                    if (subtree == null)
                        return null;
                    return WorkspacePath.CombineCmPath(subtree.CmPath, path);
                }
            }
            return null;
        }

        static SubtreeInfo GetSubtreeForRoot(object itemId, IList<SubtreeInfo> subtrees)
        {
            foreach (SubtreeInfo subtree in subtrees)
            {
                if (subtree.IsRootItem(itemId))
                    return subtree;
            }
            return null;
        }
    }
}
