/*
 * Maps item ids, as given by NodeItemIdResolver.GetChildItemId, to the node that holds each item,
 * across all subtrees. The map is built lazily on the first Contains or TryGetParent by a
 * breadth-first walk from each subtree root. The walk skips transformed nodes and does not go
 * inside xlink nodes. Until the map exists, the update methods do nothing, because the later full
 * build reads the current subtree roots. Once built, they keep the map in step with each edit, and
 * DeleteNode discards the whole map when a removed node had children.
 */
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    using System.Collections.Generic;

    internal class ParentNodeCache
    {
        internal ParentNodeCache(IList<SubtreeInfo> subtrees)
        {
            mSubtrees = subtrees;
        }

        /// <summary>
        /// Lets callers check whether the map exists without starting a build.
        /// </summary>
        internal bool IsFilled { get { return mParents != null; } }

        internal bool Contains(object itemId)
        {
            if (mParents == null)
                BuildParents();
            return mParents.ContainsKey(itemId);
        }

        internal bool TryGetParent(object itemId, out WorkspaceTreeNode parent)
        {
            if (mParents == null)
                BuildParents();
            return mParents.TryGetValue(itemId, out parent);
        }

        internal void UpdateChildrenParent(WorkspaceTreeNode node)
        {
            if (mParents == null)
                return;

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                if (TransformedWorkspaceTreeNode.IsTransformedNode(child))
                    continue;

                mParents[NodeItemIdResolver.GetChildItemId(child)] = node;
            }
        }

        internal void AddNode(object itemId, WorkspaceTreeNode parent)
        {
            if (mParents == null)
                return;
            mParents[itemId] = parent;
        }

        internal void DeleteNode(WorkspaceTreeNode removedNode)
        {
            if (mParents == null)
                return;

            // The removed node's descendants still have entries, so the whole map is dropped and
            // rebuilt on the next lookup instead of keeping them.
            if (removedNode.HasChildren)
            {
                mParents = null;
                return;
            }
            mParents.Remove(NodeItemIdResolver.GetChildItemId(removedNode));
        }

        internal void UpdateParent(WorkspaceTreeNode node, WorkspaceTreeNode parent)
        {
            if (mParents == null)
                return;

            mParents[NodeItemIdResolver.GetChildItemId(node)] = parent;
        }

        void BuildParents()
        {
            mParents = new Dictionary<object, WorkspaceTreeNode>();

            foreach (SubtreeInfo subtree in mSubtrees)
                FillParents(subtree);
        }

        void FillParents(SubtreeInfo subTree)
        {
            if (!subTree.Root.HasChildren)
                return;

            Queue<WorkspaceTreeNode> nodes = new Queue<WorkspaceTreeNode>();
            nodes.Enqueue(subTree.Root);

            while(nodes.Count > 0)
            {
                WorkspaceTreeNode currentNode = nodes.Dequeue();

                foreach (WorkspaceTreeNode child in currentNode.Children)
                {
                    if (TransformedWorkspaceTreeNode.IsTransformedNode(child))
                        continue;

                    // An xlink child is recorded under its GUID, but its children are not walked.
                    // A later child with the same id overwrites the earlier parent.
                    mParents[NodeItemIdResolver.GetChildItemId(child)] = currentNode;

                    if (!child.HasChildren)
                        continue;

                    if (XlinkWorkspaceTreeNode.IsXlinkWkNode(child))
                        continue;

                    nodes.Enqueue(child);
                }
            }
        }

        IList<SubtreeInfo> mSubtrees;
        Dictionary<object, WorkspaceTreeNode> mParents;
    }
}
