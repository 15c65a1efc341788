/*
 * Keeps the in-memory workspace tree of an update in step with the workspace tree handler as nodes
 * are added, changed, renamed and moved. Paths are resolved from the root node's name one
 * component at a time, and nodes for repository items are found through a MountPointItemCache that
 * is indexed at construction and updated whenever a node is replaced or its item changes.
 * UpdateWorkspaceNode, UpdateNodePath and UpdateNodeName apply a change to the in-memory tree
 * first, then push it to the tree handler as an update or a move. New nodes are built as xlink,
 * transformed or standard nodes from the incoming tree node and marked visited, so the later
 * deletion pass leaves them.
 */
using System;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

using TreeNode = Codice.CM.Common.Tree.TreeNode;

namespace Codice.Client.BaseCommands.Update
{
    internal class UpdateWorkspaceTree
    {
        internal UpdateWorkspaceTree(
            UpdateCommonData updateData,
            WorkspaceTreeNode root,
            UpdateDeleter deleter)
        {
            mUpdateData = updateData;
            mRoot = root;
            mDeleter = deleter;

            mCache = new MountPointItemCache(updateData);
            // The whole starting tree is indexed under the base update mount; a null root indexes
            // nothing.
            mCache.BuildIndex(mRoot, true, updateData.GetBaseUpdateMount().Id);
        }

        internal WorkspaceTreeNode GetNodeForPath(string path)
        {
            if (mRoot == null)
                return null;

            // The root's name holds its full path, so the root itself is matched by comparing
            // whole paths.
            if (PathHelper.IsSamePath(path, mRoot.Name))
                return mRoot;

            if (!PathHelper.IsContainedOn(path, mRoot.Name))
                return null;

            // Strips the root prefix and the separator after it: for root c:\wk and path c:\wk\a\b
            // the rest is a\b; a root already ending in a separator, such as c:\, has none to
            // skip.
            if (PathHelper.EndsWithSeparator(mRoot.Name, Path.DirectorySeparatorChar))
                path = path.Substring(mRoot.Name.Length);
            else
                path = path.Substring(mRoot.Name.Length + 1);

            return GetNodeForPath(mRoot, path);
        }

        /// <summary>
        /// Resolves one component per call: for a\b\c it finds a under parent, then recurses with
        /// b\c, and returns null once a component is missing. Each nested call adds its own span to
        /// the timer.
        /// </summary>
        internal WorkspaceTreeNode GetNodeForPath(WorkspaceTreeNode parent, string path)
        {
            int start = StatTimer.GetTime();

            try
            {
                int separatorPos = path.IndexOf(Path.DirectorySeparatorChar);
                if (separatorPos == -1)
                {
                    return WorkspaceNodeOperations.GetChild(parent, path);
                }

                string subpath = path.Substring(0, separatorPos);
                WorkspaceTreeNode node = WorkspaceNodeOperations.GetChild(parent, subpath);

                if (node == null)
                    return null;

                path = path.Substring(separatorPos + 1);

                return GetNodeForPath(node, path);
            }
            finally
            {
                StatTimer.UpdateTimer(
                    StatTimer.KnownTimers.timerGetContentForPath,
                    start);
            }
        }

        internal WorkspaceTreeNode FindNodeForMountRepItem(
            MountPoint mount,
            long itemId)
        {
            int start = StatTimer.GetTime();

            try
            {
                WorkspaceTreeNode result = mCache.GetMountPointItemNode(mount.Id, itemId);
                if (result == null)
                    return null;

                // A node cached under the mount only counts if it also belongs to the mount's
                // repository.
                if (!result.RepSpec.Equals(mount.RepSpec))
                    return null;

                return result;
            }
            finally
            {
                StatTimer.UpdateTimer(
                    StatTimer.KnownTimers.timerGetWkRevForItem,
                    start);
            }
        }

        internal void UpdateNodePath(
            WorkspaceTreeNode node,
            string newPath,
            string oldPath)
        {
            // The workspace move happens only when the in-memory path really changed.
            if (!ChangeNodePath(node, newPath, oldPath))
                return;

            MoveOnWk(oldPath, newPath);
        }

        internal WorkspaceTreeNode UpdateWorkspaceNode(
            UpdateNode node,
            FileLocalInfo localInfo)
        {
            // The in-memory tree is updated first, then the same node is written to the tree
            // handler under the update path.
            WorkspaceTreeNode result = UpdateWorkspaceNodeInUpdateTreeOnly(node, localInfo);
            UpdateWorkspaceNodeInWorkspace(node.Path, result);
            return result;
        }

        internal void UpdateNodeName(
            WorkspaceTreeNode node,
            string newName,
            string parentPath)
        {
            string oldName = node.Name;
            // Only the name changes; the node stays under the same parent.
            WorkspaceTreeNode.Raw.SetName(node, newName);

            string oldPath = Path.Combine(parentPath, oldName);
            string newPath = Path.Combine(parentPath, newName);

            MoveOnWk(oldPath, newPath);
        }

        internal void CheckDuplicateItems()
        {
            // Only subtrees of visited nodes are compared.
            mCache.CheckDuplicateItems(mRoot, mUpdateData.GetBaseUpdateMount().Id);
        }

        internal void DeleteOldWkrevs()
        {
            if (mRoot == null)
                return;

            // Unvisited nodes under the root are the ones removed.
            mDeleter.DeleteWorkspaceRevisions(mRoot);
        }

        internal WorkspaceTreeNode UpdateWorkspaceNodeInUpdateTreeOnly(
            UpdateNode node,
            FileLocalInfo localInfo)
        {
            // No workspace node means the item is new to the workspace.
            if (node.WkNode == null)
                return UpdateNewNodeInTree(node, localInfo);

            return UpdateExistingNodeInTree(node, localInfo);
        }

        internal static WorkspaceTreeNode BuildNode(
            RepositorySpec repSpec,
            TreeNode node,
            FileLocalInfo localInfo,
            string itemName)
        {
            // Xlink is tested before transformed, so a node that is both becomes an xlink node.
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                ClientXlink xlink = XlinkResolver.Get().
                    ConvertXlinkToClientXlink(XlinkTreeNode.GetXlink(node), repSpec);

                return WorkspaceNodeBuilder.CreateXlinkNode(
                    repSpec,
                    node.RevInfo,
                    localInfo,
                    itemName,
                    node.ItemFSProtection,
                    xlink);
            }

            if (TransformedTreeNode.IsTransformedNode(node))
            {
                return WorkspaceNodeBuilder.CreateTransformedNode(
                    repSpec,
                    node.RevInfo,
                    localInfo,
                    itemName,
                    node.ItemFSProtection,
                    TransformedTreeNode.GetTransformedMountId(node)
                );
            }

            return WorkspaceNodeBuilder.CreateStandardNode(
                repSpec, 
                node.RevInfo,
                localInfo,
                itemName,
                node.ItemFSProtection);
        }

        void UpdateWorkspaceNodeInWorkspace(string path, WorkspaceTreeNode wkNode)
        {
            int start = StatTimer.GetTime();

            string original = wkNode.Name;
            // The handler gets the node with its full update path as name, and the short name is
            // put back afterward so the in-memory tree keeps item names.
            WorkspaceTreeNode.Raw.SetName(wkNode, path);

            mUpdateData.TreeHandler.UpdateNode(mUpdateData.WkInfo, wkNode);

            WorkspaceTreeNode.Raw.SetName(wkNode, original);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerUpdWkInfo,
                start);
        }

        WorkspaceTreeNode UpdateExistingNodeInTree(
            UpdateNode node,
            FileLocalInfo localInfo)
        {
            // A different item id at the same place means the cache entry under the old id has to
            // go.
            bool bSetInCacheIfNew = !node.WkNode.RevInfo.ItemId.Equals(
                node.TreeNode.RevInfo.ItemId);

            if (bSetInCacheIfNew)
                mCache.RemoveMountPointItem(
                    node.Mount.Id, node.WkNode.RevInfo.ItemId);

            WorkspaceTreeNode result = node.WkNode;

            // Xlink and transformed nodes are rebuilt rather than edited in place: a node of the
            // right kind replaces the old one and takes over its children.
            if (InvolveNonStandardNodes(node))
            {
                WorkspaceTreeNode newNode = CreateWkTreeNode(
                    node.Mount.RepSpec,
                    node.TreeNode,
                    localInfo,
                    node.TreeNode.Name);

                ReplaceWkTreeNode(node.WkNode, newNode);

                result = newNode;

                // The replacement is always indexed, even with an unchanged item id, so the cache
                // points at the new object.
                mCache.SetMountPointItem(
                    node.Mount.Id, result.RevInfo.ItemId, result, false);
            }
            else
            {
                WorkspaceTreeNode.Raw.SetRepSpecRevisionFsProtAndLocalInfo(
                    result,
                    node.Mount.RepSpec,
                    node.TreeNode.RevInfo,
                    localInfo,
                    node.TreeNode.ItemFSProtection);

                // The edited node is the same object, so it needs indexing only if its item id
                // changed.
                if (bSetInCacheIfNew)
                    mCache.SetMountPointItem(
                        node.Mount.Id, result.RevInfo.ItemId, result, false);
            }

            string nodePath = WorkspaceTreeNodePathResolver.GetNodePath(result);

            // A node found elsewhere than the update path says is moved in memory only; unlike
            // UpdateNodePath, no move is sent to the tree handler here.
            if (!PathHelper.IsSamePath(nodePath, node.Path))
            {
                ChangeNodePath(
                    result,
                    node.Path,
                    WorkspaceTreeNodePathResolver.GetNodeFullPath(result));
            }

            return result;
        }

        bool InvolveNonStandardNodes(UpdateNode node)
        {
            if (XlinkTreeNode.IsXlinkNode(node.TreeNode) ||
                XlinkWorkspaceTreeNode.IsXlinkWkNode(node.WkNode) ||
                TransformedTreeNode.IsTransformedNode(node.TreeNode) ||
                TransformedWorkspaceTreeNode.IsTransformedNode(node.WkNode))
            {
                return true;
            }

            return false;
        }

        WorkspaceTreeNode UpdateNewNodeInTree(
            UpdateNode node,
            FileLocalInfo localInfo)
        {
            WorkspaceTreeNode result;

            // With no tree yet, the node at the base update path becomes the root and keeps the
            // full path as its name, as GetNodeForPath expects.
            if (mRoot == null && 
                mUpdateData.BaseUpdatePath.Equals(node.Path))
            {
                result = CreateWkTreeNode(
                    node.Mount.RepSpec,
                    node.TreeNode,
                    localInfo,
                    node.Path);

                mRoot = result;
            }
            else
            {
                string parentDirPath = Path.GetDirectoryName(node.Path);
                string itemName = Path.GetFileName(node.Path);

                // The parent must already be in the tree; if it is not, AddChildNode returns null
                // and so does this method.
                WorkspaceTreeNode parentNode = GetNodeForPath(parentDirPath);

                result = CreateWkTreeNode(
                    node.Mount.RepSpec,
                    node.TreeNode,
                    localInfo,
                    itemName);

                result = AddChildNode(node.Mount, parentNode, result);
            }

            if (result == null)
                return null;

            result.bVisited = true;
            return result;
        }

        WorkspaceTreeNode AddChildNode(
            MountPoint mountPoint,
            WorkspaceTreeNode parentNode,
            WorkspaceTreeNode node)
        {
            if (parentNode == null)
                return null;

            WorkspaceNodeOperations.AddChild(parentNode, node);
            // Only the node itself is indexed; a node just built here has no children yet.
            mCache.BuildIndex(node, false, mountPoint.Id);

            return node;
        }

        WorkspaceTreeNode CreateWkTreeNode(
            RepositorySpec repSpec,
            TreeNode node,
            FileLocalInfo localInfo,
            string itemName)
        {
            WorkspaceTreeNode result = BuildNode(repSpec, node, localInfo, itemName);
            result.bVisited = true;

            // Only directory nodes get a child list set up here.
            if (node.RevInfo != null &&
                node.RevInfo.Type == EnumRevisionType.enDirectory)
                result.InitChildren();

            return result;
        }

        void MoveOnWk(string oldPath, string newPath)
        {
            int start = StatTimer.GetTime();

            mUpdateData.TreeHandler.Move(
                mUpdateData.WkInfo, oldPath, newPath);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerUpdateWkContent,
                start);
        }

        void ReplaceWkTreeNode(
            WorkspaceTreeNode oldWkNode, WorkspaceTreeNode newWkNode)
        {
            // Children move across before the swap so the subtree hangs under the replacement.
            WorkspaceNodeOperations.MoveChildren(oldWkNode, newWkNode);

            // A root node has no parent; the caller then holds the new node, and mRoot is moved
            // to it.
            WorkspaceTreeNode parent = oldWkNode.Parent;
            if (parent == null)
            {
                if (oldWkNode == mRoot)
                    mRoot = newWkNode;
                return;
            }

            WorkspaceNodeOperations.ReplaceChild(oldWkNode, newWkNode);
        }

        bool ChangeNodePath(
            WorkspaceTreeNode node,
            string newPath,
            string oldPath)
        {
            // Plain string equality, so a path differing only in case counts as a change.
            if (newPath.Equals(oldPath))
                return false;

            // Moving a folder into its own subfolder is rejected; for "c:\wk\a" moved to
            // "c:\wk\a\b", the new path starts with "c:\wk\a\", which throws.
            if (newPath.StartsWith(oldPath + Path.DirectorySeparatorChar))
            {
                throw new CmException("CMD_CANT_MOVE_DST_IS_SUBFOLDER_SRC", 
                    oldPath, newPath);
            }

            string newParentPath = Path.GetDirectoryName(newPath);
            string oldParentPath = Path.GetDirectoryName(oldPath);
            string itemName = Path.GetFileName(newPath);

            // With the same parent this is a rename in place, and no parent lookup is needed.
            if (newParentPath.Equals(oldParentPath))
            {
                WorkspaceTreeNode.Raw.SetName(node, itemName);
                return true;
            }

            WorkspaceTreeNode destinationParentNode = GetNodeForPath(newParentPath);

            // A destination parent missing from the tree is reported as CMD_CANT_MOVE.
            CmAssert.CheckCmNull(destinationParentNode,
                "CMD_CANT_MOVE", oldPath, newPath);

            WorkspaceNodeOperations.Move(node, destinationParentNode, itemName);
            return true;
        }

        readonly UpdateCommonData mUpdateData;
        /// <summary>
        /// Replaced when the update creates the root or rebuilds the root node.
        /// </summary>
        WorkspaceTreeNode mRoot;
        UpdateDeleter mDeleter;
        MountPointItemCache mCache;
    }
}
