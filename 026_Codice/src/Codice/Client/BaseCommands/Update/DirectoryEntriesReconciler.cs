/*
 * Matches each child of the updated tree to an existing workspace node, moving or renaming disk
 * entries so that node ends up at the child's path. TryReconcileEntry tries three strategies in
 * order: the parent's child cache, a node with the same item id elsewhere in the mount, and
 * finally the node already at the child's name under the parent. Before anything is moved in, the
 * target name is freed: an untracked entry is marked private, a controlled one is renamed to an
 * unloaded name and recorded in UpdateCommonData. After each disk change the shared
 * DirectoryDiskContent is reloaded, so later lookups in the same directory see the new state.
 */
using System;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Update
{
    // Reconcile existing workspace child with updated workspace child

    internal static class DirectoryEntriesReconciler
    {
        /// <summary>
        /// Returns the matched workspace node, or null when none of the three strategies finds a
        /// usable one.
        /// </summary>
        internal static WorkspaceTreeNode TryReconcileEntry(
            UpdateNode parentNode,
            MountPoint childMount,
            TreeNode child,
            DirectoryDiskContent diskContent,
            WorkspaceTreeChildCache workspaceChildCache,
            UpdateCommonData updateData)
        {
            WorkspaceTreeNode wkNode;

            // A match inside the same parent is tried first, so a plain rename is not handled as a
            // move from another directory.
            if (TryReconcileChildByItem(
                    parentNode, child, diskContent, workspaceChildCache, updateData, out wkNode))
                return wkNode;

            // if the path is updated and the item doesn't match by id, try to find it in the workspace by id
            if (TryReconcileMove(
                    parentNode, childMount, child, diskContent, updateData, out wkNode))
                return wkNode;

            return TryReconcilePath(
                parentNode, child, diskContent, updateData);
        }

        /// <summary>
        /// Takes the cached workspace node for the child and, if its name differs, renames it
        /// within the parent on disk and in the tree. A false result always comes with a null
        /// wkNode, so the caller can go on to the next strategy.
        /// </summary>
        static bool TryReconcileChildByItem(
            UpdateNode parentNode,
            TreeNode child,
            DirectoryDiskContent diskContent,
            WorkspaceTreeChildCache workspaceChildCache,
            UpdateCommonData updateData,
            out WorkspaceTreeNode wkNode)
        {
            int initTime = StatTimer.GetTime();
            try
            {
                wkNode = workspaceChildCache.GetWorkspaceTreeNode(child);
                if (wkNode == null)
                    return false;

                // A node already claimed by another child in this update is never handed out
                // twice.
                if (wkNode.bVisited)
                {
                    wkNode = null;
                    return false;
                }

                if (child.Name == wkNode.Name)
                {
                    wkNode.bVisited = true;
                    return true;
                }

                // Names equal apart from case, as judged by PathHelper, are fixed in place rather
                // than freed and moved.
                if (PathHelper.IsCaseInsensitiveFsSameName(wkNode.Name, child.Name))
                {
                    FixCaseInsensitiveName(parentNode, child, wkNode, diskContent, updateData);
                    wkNode.bVisited = true;
                    return true;
                }

                string childPath = Path.Combine(parentNode.Path, child.Name);

                // Another entry may already sit at the child's name; it is moved aside first so
                // the rename below has a free target.
                if (!TryFreePath(parentNode, child, childPath, diskContent, updateData))
                {
                    wkNode = null;
                    return false;
                }

                string oldWkPath = Path.Combine(parentNode.Path, wkNode.Name);

                if (!TryMoveOnDisk(oldWkPath, childPath, diskContent))
                {
                    wkNode = null;
                    return false;
                }

                updateData.MessageManager.NotifyMovedItem(oldWkPath, childPath, wkNode.RevInfo);

                // The tree is renamed only after the disk move succeeded, so tree and disk keep
                // the same name.
                updateData.WkTree.UpdateNodeName(wkNode, child.Name, parentNode.Path);
                wkNode.bVisited = true;
                return true;
            }
            finally
            {
                // Inside finally so the rename timer is charged on every return path, including
                // the early ones.
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerRenames, initTime);
            }
        }

        /// <summary>
        /// Handles an item that moved here from another directory of the same mount. Same-parent
        /// matches and nodes already visited are rejected, so only a true cross-directory move is
        /// carried out here.
        /// </summary>
        static bool TryReconcileMove(
            UpdateNode parentNode,
            MountPoint childMount,
            TreeNode child,
            DirectoryDiskContent diskContent,
            UpdateCommonData updateData,
            out WorkspaceTreeNode wkNode)
        {
            int initTime = StatTimer.GetTime();
            try
            {
                wkNode = GetWkMovedNode(
                    childMount, child, updateData);

                if (wkNode == null)
                    return false;

                // A node already under this parent was not matched by the cache step; it is left
                // to the name-based step instead of being moved onto itself.
                if (wkNode.Parent == parentNode.WkNode)
                {
                    wkNode = null;
                    return false;
                }

                if (wkNode.bVisited)
                {
                    wkNode = null;
                    return false;
                }

                string childPath = Path.Combine(parentNode.Path, child.Name);

                if (!TryFreePath(parentNode, child, childPath, diskContent, updateData))
                {
                    wkNode = null;
                    return false;
                }

                // The old path comes from the node's own position in the tree, because it lives
                // under a different parent than parentNode.
                string oldWkPath = WorkspaceTreeNodePathResolver.GetNodeFullPath(wkNode);

                if (!TryMoveOnDisk(oldWkPath, childPath, diskContent))
                {
                    wkNode = null;
                    return false;
                }

                updateData.MessageManager.NotifyMovedItem(oldWkPath, childPath, wkNode.RevInfo);

                // UpdateNodePath relocates the node in the tree; unlike the other two strategies
                // this one does not set bVisited here.
                updateData.WkTree.UpdateNodePath(wkNode, childPath, oldWkPath);
                return true;
            }
            finally
            {
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerMoves, initTime);
            }
        }

        /// <summary>
        /// Falls back to whatever workspace node already has the child's name under the parent. If
        /// its revision type is not compatible with the child's, the entry is moved out of the way
        /// and null is returned.
        /// </summary>
        static WorkspaceTreeNode TryReconcilePath(
            UpdateNode parentNode,
            TreeNode child,
            DirectoryDiskContent diskContent,
            UpdateCommonData updateData)
        {
            WorkspaceTreeNode wkNode = updateData.WkTree.GetNodeForPath(
                parentNode.WkNode, child.Name);

            if (wkNode == null)
                return wkNode;

            if (wkNode.bVisited)
                return null;

            if (!AreCompatibleTypes.Revisions(
                    child.RevInfo,
                    wkNode.RevInfo,
                    !SymlinkSupport.IsUnixOrEnabled()))
            {
                // The result of freeing the path is not checked; null is returned either way.
                TryFreePath(
                    parentNode,
                    child,
                    Path.Combine(parentNode.Path, child.Name),
                    diskContent,
                    updateData);

                return null;
            }

            wkNode.bVisited = true;

            // Otherwise the lookup returned a node whose name is not exactly child.Name, and the
            // name is aligned to the child's.
            if (child.Name.Equals(wkNode.Name))
                return wkNode;

            FixCaseInsensitiveName(parentNode, child, wkNode, diskContent, updateData);
            return wkNode;
        }

        /// <summary>
        /// Renames the tree node first, unconditionally, and then renames on disk only when an
        /// entry is found whose name differs from child.Name. A failed disk rename is logged at
        /// info level and swallowed, so the tree may hold the new name while the disk keeps the old
        /// one.
        /// </summary>
        static void FixCaseInsensitiveName(
            UpdateNode parentNode,
            TreeNode child,
            WorkspaceTreeNode wkNode,
            DirectoryDiskContent diskContent,
            UpdateCommonData updateData)
        {
            string oldWkName = wkNode.Name;
            updateData.WkTree.UpdateNodeName(wkNode, child.Name, parentNode.Path);

            FsNode fsNode = diskContent.FindChild(child.Name);
            // Nothing to move when the disk has no such entry or already uses the exact new name.
            if (fsNode.IsMissing || child.Name == fsNode.Name)
                return;

            string childPath = Path.Combine(parentNode.Path, child.Name);
            string oldWkPath = Path.Combine(parentNode.Path, oldWkName);

            try
            {
                BaseServices.MoveOnDisk(oldWkPath, childPath);

                updateData.MessageManager.NotifyMovedItem(oldWkPath, childPath, wkNode.RevInfo);
            }
            catch (Exception ex)
            {
                mLog.InfoFormat(
                    "Case-sensitive rename from {0} to {1} cannot be appplied. Error: {2}",
                    oldWkPath, childPath, ex.Message);
            }
        }

        /// <summary>
        /// Returns false after logging if the move throws; on success the cached directory listing
        /// is stale, so it is reloaded.
        /// </summary>
        static bool TryMoveOnDisk(string oldPath, string newPath, DirectoryDiskContent diskContent)
        {
            try
            {
                BaseServices.MoveOnDisk(oldPath, newPath);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Item {0} cannot be moved to its new path {1}. Error: {2}",
                    oldPath, newPath, ex.Message);
                return false;
            }

            diskContent.ReloadDirectoryContent();
            return true;
        }

        /// <summary>
        /// Frees childPath in the parent so another entry can take it. With no workspace node at
        /// that name, an existing disk entry is marked private. With a controlled node, the node is
        /// renamed to an unloaded name and recorded through AddUnloaded. For example, a controlled
        /// "a.txt" missing on disk becomes "a.txt.unloaded.0" in the tree. FilePreserver later
        /// searches such bMarkedAsRemoved nodes for reusable content.
        /// </summary>
        static bool TryFreePath(
            UpdateNode parentNode,
            TreeNode child,
            string childPath,
            DirectoryDiskContent diskContent,
            UpdateCommonData updateData)
        {
            // A parent without a workspace node has no controlled children, so any entry at the
            // path is handled as private.
            WorkspaceTreeNode wkNode = parentNode.WkNode == null ?
                null :
                updateData.WkTree.GetNodeForPath(parentNode.WkNode, child.Name);

            if (wkNode == null)
            {
                // Private
                if (!diskContent.ContainsChild(child.Name))
                    return true;

                try
                {
                    BaseServices.MarkAsPrivate(childPath);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Private path {0} cannot be set as private. Error: {1}", childPath, ex.Message);
                    return false;
                }

                diskContent.ReloadDirectoryContent();
                return true;
            }

            // Controlled
            string newName = string.Format("{0}.unloaded.{1}", wkNode.Name, 0);

            // When the entry exists on disk, the name chosen by MarkAsDeleted replaces the
            // default, so tree and disk agree.
            if (diskContent.ContainsChild(child.Name))
            {
                try
                {
                    newName = Path.GetFileName(BaseServices.MarkAsDeleted(childPath));
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "Controlled path {0} cannot be set as unloaded to be reused. Error: {1}", childPath, ex.Message);
                    return false;
                }

                diskContent.ReloadDirectoryContent();
            }

            updateData.AddUnloaded(childPath, Path.Combine(parentNode.Path, newName));
            updateData.WkTree.UpdateNodeName(wkNode, newName, parentNode.Path);
            wkNode.bMarkedAsRemoved = true;
            return true;
        }

        static bool IsFile(TreeNode node)
        {
            return node.RevInfo != null &&
                node.RevInfo.Type != EnumRevisionType.enDirectory;
        }

        /// <summary>
        /// Looks up the workspace node with the child's item id in the given mount, wherever it
        /// sits in the tree.
        /// </summary>
        static WorkspaceTreeNode GetWkMovedNode(
            MountPoint mountPoint,
            TreeNode child,
            UpdateCommonData updateData)
        {
            if (UnresolvedXlinkUpdater.IsUnresolvedXlink(child))
            {
                return null; // Don't try to get the moved wk node of unresolved xls
            }

            return updateData.WkTree.FindNodeForMountRepItem(mountPoint, child.RevInfo.ItemId);
        }

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
