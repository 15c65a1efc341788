/*
 * Simulates add, delete and move on a workspace tree without changing the nodes the tree holds, so
 * GetItemPath, IsValidPathForItem and IsPathInUse answer as if the operations had been applied.
 * BuildWorkspaceTreeOperations takes the tree's reader lock, and the checker keeps it until Close
 * releases it. Edits copy on write: each node on a path to be changed is cloned by
 * ChangedWkNodeBuilder the first time it is touched, recorded in mChangedNodes by item id, and put
 * in place of the original in its parent. ParentNodeCache and the subtree list are updated after
 * each change.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree
{
    using Codice.CM.Common;
    using Codice.CM.Common.Merge;
    using Codice.CM.WorkspaceServer.Tree.OperationsChecker;
    using Codice.Client.Common.WkTree;
    using Codice.CM.Common.Tree;
    using Codice.Client.Commands.Xlinks;

    internal class WorkspaceTreeOperationsChecker : IWorkspaceTreeOperationsChecker, MergePathResolver.IPathFinder, ConflictPath.ICheckPathInUse
    {
        internal static WorkspaceTreeOperationsChecker BuildWorkspaceTreeOperations(
            WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            // On success the returned checker keeps the lock; it is released here only when
            // building the subtrees throws.
            wkTree.AcquireReaderLock();
            try
            {
                List<SubtreeInfo> subtrees = SubtreesInfoBuilder.BuildSubtrees(mount, wkTree);

                return new WorkspaceTreeOperationsChecker(
                    wkInfo, mount, subtrees, wkTree);
            }
            catch
            {
                wkTree.ReleaseReaderLock();
                throw;
            }
        }

        public void Close()
        {
            // A second Close does nothing because mWkTree is cleared below.
            if (mWkTree == null)
                return;

            mWkTree.ReleaseReaderLock();

            mSubtrees = null;
            mNodeBuilder = null;
            mParentsCache = null;
            mWkTree = null;
        }

        public void Add(string cmPath, RevisionInfo revInfo, Xlink xlink, int itemfsprot)
        {
            // Resolving the parent clones every untouched node from the subtree root down to it,
            // so the insert below changes only copies.
            WorkspaceTreeNode parent = ProcessNodeToChange(MergePathOperations.GetParent(cmPath));

            string childName = MergePathOperations.GetName(cmPath);
            // Existence is checked with PathHelper.IsSameName rather than exact equality.
            if (ChildSearcher.GetChildByName(parent, childName) != null)
                throw new CmException("ITEM_EXISTS", GetWkPath(cmPath));

            if(parent.Children == null)
                parent.InitChildren();

            WorkspaceTreeNode newNode = mNodeBuilder.CreateNode(childName, revInfo, xlink, itemfsprot);
            WorkspaceTreeNode.Raw.AddWithoutParentUpdate(parent, newNode);

            // The new node is marked as changed so later edits use it without cloning it. It goes
            // into the parent cache only if that cache is already built.
            object itemId = NodeItemIdResolver.GetChildItemId(newNode);
            mChangedNodes[itemId] = newNode;
            mParentsCache.AddNode(itemId, parent);
        }

        public void Delete(string cmPath)
        {
            WorkspaceTreeNode parent = ProcessNodeToChange(MergePathOperations.GetParent(cmPath));
            // A parent with no children and a missing child both throw ISNOT_WK for the deleted
            // path.
            if (!parent.HasChildren)
                throw BuildNotFoundError(cmPath);

            string childName = MergePathOperations.GetName(cmPath);
            WorkspaceTreeNode removedNode = WorkspaceTreeNode.Raw.RemoveChildByName(parent, childName, PathHelper.GetPathComparer());
            if (removedNode == null)
                throw BuildNotFoundError(cmPath);

            // If the removed node had children, the cache drops its whole map.
            mParentsCache.DeleteNode(removedNode);
        }

        public void Move(string srcCmPath, string dstCmPath)
        {
            WorkspaceTreeNode srcParent = ProcessNodeToChange(MergePathOperations.GetParent(srcCmPath));

            WorkspaceTreeNode nodeToMove = ChildSearcher.GetChildByName(
                srcParent, MergePathOperations.GetName(srcCmPath));
            if (nodeToMove == null)
                throw BuildNotFoundError(srcCmPath);

            WorkspaceTreeNode dstParent = ProcessNodeToChange(MergePathOperations.GetParent(dstCmPath));

            string dstName = MergePathOperations.GetName(dstCmPath);
            // This destination check is case-sensitive, unlike the source lookup, so a name that
            // differs only in case does not count as taken.
            if (ChildSearcher.GetChildByNameWithSameCase(dstParent, dstName) != null)
                throw new CmException("DESTINATION_ALREADY_EXIST", GetWkPath(dstCmPath)); 

            // A null parent clones the node without replacing it in srcParent. The copy is added
            // to dstParent, then the old node is removed from srcParent.
            WorkspaceTreeNode processedNode = ProcessNodeToChange(null, nodeToMove);
            WorkspaceTreeNode.Raw.SetName(processedNode, dstName);

            if(dstParent.Children == null)
                dstParent.InitChildren();
            WorkspaceTreeNode.Raw.AddWithoutParentUpdate(dstParent, processedNode);

            WorkspaceTreeNode.Raw.RemoveWithoutParentUpdate(srcParent, nodeToMove);
            mParentsCache.UpdateParent(processedNode, dstParent);

            // Subtree root paths under the moved path are rewritten so later lookups find them at
            // the new place.
            UpdateSubTrees(srcCmPath, dstCmPath);
        }

        public string GetItemPath(object itemId)
        {
            return ItemPathBuilder.GetItemPath(itemId, mSubtrees, mParentsCache);
        }

        public bool IsValidPathForItem(string cmPath, object itemId)
        {
            // When the cache is built and has no entry for the item, the item can only be a
            // subtree root, so the answer is whether cmPath is the root path of a subtree rooted
            // at that item.
            if (mParentsCache.IsFilled && !mParentsCache.Contains(itemId))
            {
                foreach (SubtreeInfo subtree in mSubtrees)
                {
                    if (!subtree.IsRootPath(cmPath))
                        continue;

                    if (subtree.IsRootItem(itemId))
                        return true;
                }
                return false;
            }

            // Otherwise the node at cmPath is found and its id compared; GetItemId keys an xlink
            // node by GUID unless it is the subtree root.
            SubtreeInfo subTreeOfPath = FindSubtree(cmPath);
            WorkspaceTreeNode node = NodeSearcher.GetNode(cmPath, subTreeOfPath);
            return node != null &&
                itemId.Equals(NodeItemIdResolver.GetItemId(node, subTreeOfPath));
        }

        public bool IsPathInUse(string cmPath)
        {
            WorkspaceTreeNode node = NodeSearcher.GetNode(cmPath, FindSubtree(cmPath));
            return node != null;
        }

        public string GetPathSeparator()
        {
            // Cm paths here are split on '/' in ProcessNodeToChange and NodeSearcher.
            return "/";
        }

        /// <summary>
        /// Returns a changeable copy of the node at cmPath, cloning each untouched node from the
        /// subtree root down. It throws ISNOT_WK for a null or empty path, a path in no subtree, a
        /// missing level, or a path through a transformed node or beyond an xlink.
        /// </summary>
        WorkspaceTreeNode ProcessNodeToChange(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                throw BuildNotFoundError(cmPath);

            SubtreeInfo subTreeOfPath = FindSubtree(cmPath);
            if (subTreeOfPath == null)
                throw BuildNotFoundError(cmPath);

            WorkspaceTreeNode result = ProcessRootNodeToChange(subTreeOfPath);
            if (subTreeOfPath.IsRootPath(cmPath))
                return result;

            string subTreePath = subTreeOfPath.GetSubTreePath(cmPath);
            string[] level = subTreePath.Split(
                new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < level.Length; i++)
            {
                WorkspaceTreeNode child = ChildSearcher.GetChildByName(result, level[i]);
                if (child == null)
                    throw BuildNotFoundError(cmPath);

                if(NodeSearcher.IsChildOutsideSubTree(child, i, level))
                    throw BuildNotFoundError(cmPath);

                // Puts the child's clone in place of the child in result, so the chain of copies
                // stays linked; nodes already changed are returned as they are.
                result = ProcessNodeToChange(result, child);
            }

            return result;
        }

        SubtreeInfo FindSubtree(string cmPath)
        {
            // With a single subtree, it is returned without checking that cmPath lies inside it.
            if (mSubtrees.Count == 1)
                return mSubtrees[0];

            // Subtrees are sorted deepest path first, so the first one that contains cmPath is the
            // most specific.
            foreach (SubtreeInfo subtree in mSubtrees)
            {
                if (WorkspacePath.InCmPath(cmPath, subtree.CmPath))
                {
                    return subtree;
                }
            }
            return null;
        }

        CmClientException BuildNotFoundError(string cmPath)
        {
            return new CmClientException("ISNOT_WK", GetWkPath(cmPath));
        }

        WorkspaceTreeNode ProcessRootNodeToChange(SubtreeInfo subTreeInfo)
        {
            object itemId = NodeItemIdResolver.GetRootItemId(subTreeInfo.Root);
            // A root has no parent node to update, so a changed root is stored back into its
            // SubtreeInfo.
            if (mChangedNodes.ContainsKey(itemId))
                return subTreeInfo.Root;

            WorkspaceTreeNode changedRoot = BuildChangedNode(subTreeInfo.Root, itemId);
            subTreeInfo.UpdateSubTree(changedRoot);

            return subTreeInfo.Root; 
        }

        WorkspaceTreeNode ProcessNodeToChange(WorkspaceTreeNode parent, WorkspaceTreeNode node)
        {
            object itemId = NodeItemIdResolver.GetChildItemId(node);

            // Changed nodes are keyed by item id, so a node that was already cloned is recognised
            // and not cloned again.
            if (mChangedNodes.ContainsKey(itemId))
                return node;

            WorkspaceTreeNode changedNode = BuildChangedNode(node, itemId);

            if(parent != null)
                WorkspaceTreeNode.Raw.ReplaceChildByReference(parent, node, changedNode);

            return changedNode;
        }

        WorkspaceTreeNode BuildChangedNode(WorkspaceTreeNode node, object itemId)
        {
            WorkspaceTreeNode changedNode = mNodeBuilder.BuildChangedNode(node);
            mChangedNodes[itemId] = changedNode;

            // The clone now holds the children, so their cached parent entries are pointed at it.
            if (changedNode.HasChildren)
                mParentsCache.UpdateChildrenParent(changedNode); 

            return changedNode;
        }

        string GetWkPath(string path)
        {
            // Null and empty paths pass through unchanged, so BuildNotFoundError can still report
            // them.
            if (string.IsNullOrEmpty(path))
                return path;

            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, path,
                WorkspacePath.GetDirectorySeparator(mWkInfo.ClientPath));
        }

        void UpdateSubTrees(string srcCmPath, string dstCmPath)
        {
            // With a single subtree, no root path is rewritten.
            if (mSubtrees.Count == 1)
                return;

            bool hasMoved = false;
            foreach (SubtreeInfo subTree in mSubtrees)
                hasMoved = subTree.ApplyMove(srcCmPath, dstCmPath) || hasMoved;

            if (!hasMoved)
                return;

            // Sorting again keeps the deepest-first order that FindSubtree relies on after paths
            // change.
            mSubtrees.Sort(new SubTreeInfoPathReverseComparer(PathHelper.GetPathSorter())); 
        }

        WorkspaceTreeOperationsChecker(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            List<SubtreeInfo> subtrees,
            WorkspaceTree wkTree)
        {
            mWkInfo = wkInfo;
            mSubtrees = subtrees;
            mWkTree = wkTree;

            mNodeBuilder = new ChangedWkNodeBuilder(mount);
            // The parent cache uses this same subtree list, so its lazy build sees replaced roots
            // and rewritten paths.
            mParentsCache = new ParentNodeCache(subtrees);
        }

        WorkspaceInfo mWkInfo;

        List<SubtreeInfo> mSubtrees;
        ChangedWkNodeBuilder mNodeBuilder;
        ParentNodeCache mParentsCache;

        /// <summary>
        /// Maps an item id to its changeable copy; an entry here means the node has already been
        /// cloned.
        /// </summary>
        Dictionary<object, WorkspaceTreeNode> mChangedNodes = new Dictionary<object, WorkspaceTreeNode>();

        WorkspaceTree mWkTree;
    }
}
