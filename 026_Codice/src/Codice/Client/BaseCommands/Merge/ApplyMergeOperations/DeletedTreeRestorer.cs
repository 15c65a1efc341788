/*
 * Tracks which workspace items a merge has deleted. Later steps use it to ask whether an item was
 * deleted earlier, which revision it had, and whether the changes tree holds pending changes for
 * it. Build takes the workspace tree, the transformer rules and a set of changed item keys for one
 * mount. Items are keyed by RevInfo.ItemId, or by xlink GUID for linked nodes, and deleting a node
 * records it together with all its descendants. Nodes are first looked up by path; only on a miss
 * is a whole-mount index built and cached, after which every lookup goes through it.
 */
using System.Collections.Generic;

using Codice.Client.Common.WkTree;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using TreeChangedNode = Codice.Client.Commands.Tree.TreeChangedNode;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    public class DeletedTreeRestorer
    {
        /// <summary>
        /// Maps item keys to workspace nodes for one mount. Subtrees under the destinations of this
        /// mount's move rules are indexed first, then the mount's own subtree, so for an item found
        /// in both, the mount entry overwrites. A destination that no longer resolves to a node
        /// adds nothing.
        /// </summary>
        public static class WorkspaceNodesIndex
        {
            public static Dictionary<object, WorkspaceTreeNode> BuildIndex(
                MountPointWithPath mount,
                WorkspaceTreeNode wkTree,
                IList<ExtendedTransformerRule> transformerRules)
            {
                Dictionary<object, WorkspaceTreeNode> indexedWkNodes =
                    new Dictionary<object, WorkspaceTreeNode>();

                foreach (ExtendedTransformerRule rule in transformerRules)
                {
                    if (rule.Rule.Transformation != Transformations.Move)
                        continue;

                    if (!rule.MountId.Equals(mount.Id))
                        continue;

                    TransformerMoveRule moveRule = rule.Rule as TransformerMoveRule;

                    IndexSubTree(GetWkNodeForPath(moveRule.Destination, wkTree), indexedWkNodes);
                }

                // The workspace-root mount indexes the whole tree; any other mount indexes only
                // the subtree at its MountPath.
                if (mount.IsWorkspaceRoot)
                {
                    IndexSubTree(wkTree, indexedWkNodes);
                    return indexedWkNodes;
                }

                IndexSubTree(GetWkNodeForPath(mount.MountPath, wkTree), indexedWkNodes);
                return indexedWkNodes;
            }

            /// <summary>
            /// Breadth-first walk. The root is keyed by ItemId when it has a RevInfo. Transformed
            /// children are skipped together with their subtrees, and xlink children are keyed by
            /// GUID without descending into them. All other children are keyed by ItemId.
            /// </summary>
            static void IndexSubTree(
                WorkspaceTreeNode wkSubTree,
                Dictionary<object, WorkspaceTreeNode> indexedWkNodes)
            {
                if (wkSubTree == null)
                    return;

                if (wkSubTree.RevInfo != null)
                    indexedWkNodes[wkSubTree.RevInfo.ItemId] = wkSubTree;

                if (!wkSubTree.HasChildren)
                    return;

                Queue<WorkspaceTreeNode> pending = new Queue<WorkspaceTreeNode>();
                pending.Enqueue(wkSubTree);

                while (pending.Count > 0)
                {
                    WorkspaceTreeNode currentWkNode = pending.Dequeue();

                    foreach (WorkspaceTreeNode child in currentWkNode.Children)
                    {
                        if (TransformedWorkspaceTreeNode.IsTransformedNode(child))
                            continue;

                        if (XlinkWorkspaceTreeNode.IsXlinkWkNode(child))
                        {
                            indexedWkNodes[XlinkWorkspaceTreeNode.GetXlink(child).GUID] = child;
                            continue;
                        }

                        indexedWkNodes[child.RevInfo.ItemId] = child;

                        if (!child.HasChildren)
                            continue;

                        pending.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Same subtree selection as WorkspaceNodesIndex, but over the changes tree. Only the keys
        /// matter: every value is null, so the dictionary acts as a set for HadChangesInside. A
        /// null changes tree gives an empty set.
        /// </summary>
        public static class ChangedItemsIndex
        {
            public static Dictionary<object, object> BuildIndex(
                MountPointWithPath mount,
                TreeChangedNode chgTree,
                IList<ExtendedTransformerRule> transformerRules)
            {
                Dictionary<object, object> changedItems = new Dictionary<object, object>();

                if (chgTree == null)
                    return changedItems;

                foreach (ExtendedTransformerRule rule in transformerRules)
                {
                    if (rule.Rule.Transformation != Transformations.Move)
                        continue;

                    if (!rule.MountId.Equals(mount.Id))
                        continue;

                    TransformerMoveRule moveRule = rule.Rule as TransformerMoveRule;

                    IndexSubTree((TreeChangedNode)TreeWalker.GetNodeForPath(
                        moveRule.Destination, chgTree), changedItems);
                }

                if (mount.IsWorkspaceRoot)
                {
                    IndexSubTree(chgTree, changedItems);
                    return changedItems;
                }

                IndexSubTree((TreeChangedNode)TreeWalker.GetNodeForPath(
                    mount.MountPath, chgTree), changedItems);

                return changedItems;
            }

            /// <summary>
            /// Mirrors the workspace walk: transformed children are skipped, and xlinked ones are
            /// keyed by GUID and not descended into.
            /// </summary>
            static void IndexSubTree(
                TreeChangedNode chgSubTree,
                Dictionary<object, object> changedItems)
            {
                if (chgSubTree == null)
                    return;

                if (chgSubTree.RevInfo != null)
                    changedItems[chgSubTree.RevInfo.ItemId] = null;

                if (!chgSubTree.HasChildren)
                    return;

                Queue<TreeChangedNode> pending = new Queue<TreeChangedNode>();
                pending.Enqueue(chgSubTree);

                while (pending.Count > 0)
                {
                    TreeChangedNode currentChgNode = pending.Dequeue();

                    foreach (TreeChangedNode child in currentChgNode.Children)
                    {
                        if (child.IsTransformed)
                            continue;

                        if (child.Xlinked)
                        {
                            changedItems[child.Xlink.GUID] = null;
                            continue;
                        }

                        changedItems[child.RevInfo.ItemId] = null;

                        if (!child.HasChildren)
                            continue;

                        pending.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores a null path or an item not found in the workspace tree. If the item's key is
        /// already recorded, for example because an ancestor's deletion recorded its whole subtree,
        /// nothing is added. So deleting /a and then /a/b records b only once.
        /// </summary>
        internal void AddAppliedDeletedItem(
            string path,
            object itemId)
        {
            if (path == null)
                return;

            WorkspaceTreeNode wkNode = GetWorkspaceNode(path, itemId);

            if (wkNode == null)
                return;

            // Get previous deleted
            if (IsDeletedItem(GetItemId(wkNode)))
                return;

            AddDeletedItem(wkNode);
        }

        internal bool IsPreviouslyDeletedItem(
            object itemId)
        {
            return IsDeletedItem(itemId);
        }

        /// <summary>
        /// True when the changes tree had this key anywhere in the indexed mount subtrees, at any
        /// depth.
        /// </summary>
        internal bool HadChangesInside(
            object itemId)
        {
            return mChangedItems.ContainsKey(itemId);
        }

        /// <summary>
        /// Precondition: the key must already be recorded, or the dictionary indexer throws
        /// KeyNotFoundException. Check IsPreviouslyDeletedItem first.
        /// </summary>
        internal RevisionInfo GetPreviouslyDeleteRevision(
            object itemId)
        {
            WorkspaceTreeNode node = mDeletedNodes[itemId];
            return node.RevInfo;
        }

        /// <summary>
        /// Records the node and, recursively, every descendant, so a later query for any item under
        /// a deleted directory finds it.
        /// </summary>
        void AddDeletedItem(
            WorkspaceTreeNode node)
        {
            object itemId = GetItemId(node);

            mDeletedNodes[itemId] = node;

            // A linked node is recorded by its GUID, but nothing below it is.
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return;

            if (node.Children == null)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
                AddDeletedItem(child);
        }

        bool IsDeletedItem(object itemId)
        {
            return mDeletedNodes.ContainsKey(itemId);
        }

        /// <summary>
        /// Xlink nodes use their xlink's GUID and all others use RevInfo.ItemId, matching the keys
        /// both indexes use.
        /// </summary>
        object GetItemId(WorkspaceTreeNode node)
        {
            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return node.RevInfo.ItemId;

            return XlinkWorkspaceTreeNode.GetXlink(node).GUID;
        }

        /// <summary>
        /// Once the index exists, the path is ignored and only the key is looked up. Before that,
        /// the node at the path is returned when its key matches itemId. On a miss, the index is
        /// built and kept, so later calls skip the path walk.
        /// </summary>
        WorkspaceTreeNode GetWorkspaceNode(string path, object itemId)
        {
            if (mIndexedWkNodes != null)
            {
                WorkspaceTreeNode wkNode;
                return mIndexedWkNodes.TryGetValue(itemId, out wkNode) ? wkNode : null;
            }

            // The client path is converted with ClientToCM against the workspace root mWkPath,
            // giving a '/'-separated path that GetWkNodeForPath can split.
            WorkspaceTreeNode wkNodeOnPath = GetWkNodeForPath(
                WorkspacePath.ClientToCM(path, mWkPath), mWkTree);

            if (wkNodeOnPath != null && itemId.Equals(GetItemId(wkNodeOnPath)))
                return wkNodeOnPath;

            mIndexedWkNodes = WorkspaceNodesIndex.BuildIndex(
                mMount, mWkTree, mTransformerRules);

            WorkspaceTreeNode wkNode2;
            return mIndexedWkNodes.TryGetValue(itemId, out wkNode2) ? wkNode2 : null;
        }

        /// <summary>
        /// Reads the changes tree through a handler taken from CmConnection rather than the
        /// treeHandler argument. That handler's reader lock is held while the tree is read and
        /// indexed, and the finally block releases it even if indexing throws.
        /// </summary>
        static Dictionary<object, object> GetMountChangedItems(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IList<ExtendedTransformerRule> transformerRules,
            IWorkspaceTreeHandler treeHandler)
        {
            IWorkspaceTreeHandler freshTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            freshTreeHandler.AcquireReaderLock(wkInfo);

            try
            {
                TreeChangedNode chgTree = freshTreeHandler.UnsafeGetInternalChangesTree(wkInfo);

                return ChangedItemsIndex.BuildIndex(mount, chgTree, transformerRules);
            }
            finally
            {
                freshTreeHandler.ReleaseReaderLock(wkInfo);
            }
        }

        /// <summary>
        /// Private; instances come only from Build.
        /// </summary>
        DeletedTreeRestorer(
            string wkPath,
            MountPointWithPath mount,
            WorkspaceTreeNode wkTree,
            IList<ExtendedTransformerRule> transformerRules,
            Dictionary<object, object> changedItems)
        {
            mWkPath = wkPath;
            mMount = mount;
            mWkTree = wkTree;
            mTransformerRules = transformerRules;
            mChangedItems = changedItems;
        }

        /// <summary>
        /// The transformer rules are read once, and the same list is both stored and used for the
        /// changed-items index, so both see the same move destinations.
        /// </summary>
        internal static DeletedTreeRestorer Build(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler treeHandler)
        {
            IList<ExtendedTransformerRule> transformerRules =
                treeHandler.GetTransformerRules(wkInfo);

            return new DeletedTreeRestorer(
                wkInfo.ClientPath,
                mount,
                treeHandler.GetWorkspaceTree(wkInfo, wkInfo.ClientPath, true),
                transformerRules,
                GetMountChangedItems(wkInfo, mount, transformerRules, treeHandler));
        }

        /// <summary>
        /// Steps to one child per '/'-separated segment, with empty segments dropped. For example,
        /// "/src/lib" visits src and then lib, while "" or "/" returns wkTree itself. Any missing
        /// segment gives null.
        /// </summary>
        static WorkspaceTreeNode GetWkNodeForPath(
            string cmPath,
            WorkspaceTreeNode wkTree)
        {
            string[] items = cmPath.Split(
                new char[] { '/' },
                System.StringSplitOptions.RemoveEmptyEntries);

            WorkspaceTreeNode wkNode = wkTree;
            for (int i = 0; i < items.Length; i++)
            {
                wkNode = WorkspaceNodeOperations.GetChild(wkNode, items[i]);

                if (wkNode == null)
                    return null;
            }
            return wkNode;
        }

        readonly string mWkPath;
        readonly MountPointWithPath mMount;
        readonly WorkspaceTreeNode mWkTree;
        readonly IList<ExtendedTransformerRule> mTransformerRules;
        readonly Dictionary<object, object> mChangedItems;
        /// <summary>
        /// Every recorded deleted item and descendant, keyed the same way as GetItemId.
        /// </summary>
        readonly Dictionary<object, WorkspaceTreeNode> mDeletedNodes =
            new Dictionary<object, WorkspaceTreeNode>();
        /// <summary>
        /// Built lazily by GetWorkspaceNode on the first path miss; while it is null, the path
        /// lookup is still tried.
        /// </summary>
        Dictionary<object, WorkspaceTreeNode> mIndexedWkNodes = null;
    }
}
