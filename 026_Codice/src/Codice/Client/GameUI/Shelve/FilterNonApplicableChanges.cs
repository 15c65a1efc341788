/*
 * Removes from each mount's diff list, in place, the changes that cannot or need not be applied to
 * the current workspace, and returns errors for those that clash with local state. Each diff is
 * routed by status to a check that compares it with what the workspace has loaded, through
 * IWorkspaceTreeHandler, and with pending local changes, through TreeChangedNodeCache. Changes
 * already present, such as an added file with identical content, are dropped silently with no
 * error. Within one mount, added directories are recorded as accepted or discarded so their
 * children's adds can be decided without a workspace lookup.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.GameUI.Explorer;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Shelve
{
    public static class FilterNonApplicableChanges
    {
        /// <summary>
        /// Errors from all mounts are concatenated in mount order, and each ChangesByMount in
        /// changesToApply is modified.
        /// </summary>
        public static List<ErrorMessage> Filter(
            WorkspaceInfo wkInfo,
            List<ChangesByMount> changesToApply,
            TreeChangedNodeCache cache,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            List<ErrorMessage> errors = new List<ErrorMessage>();

            foreach (ChangesByMount changesInMount in changesToApply)
            {
                errors.AddRange(FilterByMount(
                    wkInfo, changesInMount, cache, wkTreeHandler));
            }

            return errors;
        }

        public static List<ErrorMessage> FilterByMount(
            WorkspaceInfo wkInfo,
            ChangesByMount changesByMount,
            TreeChangedNodeCache cache,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            List<ErrorMessage> errors = new List<ErrorMessage>();
            // Rejected diffs are collected first and removed afterwards, so the scanning loop's
            // indexes never shift under it.
            HashSet<Difference> toRemove = new HashSet<Difference>();

            // These sets live for one mount only and pass the outcome of added directories on to
            // later adds in the same list; they help only when a parent's add comes before its
            // children's.
            HashSet<long> validNewAddedItemIds = new HashSet<long>();
            HashSet<long> discardedAddedItemIds = new HashSet<long>();

            for(int i = 0; i < changesByMount.Diffs.Count; i++)
            {
                Difference diff = changesByMount.Diffs[i];

                ErrorMessage error;
                if (IsApplicable(wkInfo, changesByMount.Mount, diff, cache,
                    validNewAddedItemIds, discardedAddedItemIds,
                    wkTreeHandler, out error))
                {
                    continue;
                }

                // A rejected diff without an error is already in place or has nothing to act on,
                // and is removed silently.
                if (error != null)
                    errors.Add(error);

                toRemove.Add(diff);
            }

            // Walking backwards keeps the indexes of entries not yet visited valid while removing.
            for (int i = changesByMount.Diffs.Count - 1; i >= 0; i--)
            {
                if (!toRemove.Contains(changesByMount.Diffs[i]))
                    continue;

                changesByMount.Diffs.RemoveAt(i);
            }

            return errors;
        }

        static bool IsApplicable(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            Difference diff,
            TreeChangedNodeCache cache,
            HashSet<long> validNewAddedItemIds,
            HashSet<long> discardedAddedItemIds,
            IWorkspaceTreeHandler wkTreeHandler,
            out ErrorMessage error)
        {
            error = null;

            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    return CanApplyAdd(mount, wkInfo, diff,
                        validNewAddedItemIds, discardedAddedItemIds,
                        cache, wkTreeHandler, out error);

                case Difference.DiffNodeStatus.Deleted:
                    return CanApplyDelete(
                        mount, wkInfo, diff, cache, wkTreeHandler, out error);

                case Difference.DiffNodeStatus.Moved:
                    return CanApplyMove(
                        mount,
                        wkInfo, (DiffMoved)diff, cache, wkTreeHandler, out error);

                case Difference.DiffNodeStatus.Changed:
                    return CanApplyChange(mount, wkInfo, diff, cache, wkTreeHandler, out error);

                // Any other status passes without checks.
                default:
                    return true;
            }
        }

        static bool CanApplyAdd(
            MountPointWithPath mount,
            WorkspaceInfo wkInfo,
            Difference added,
            HashSet<long> validNewAddedItemIds,
            HashSet<long> discardedAddedItemIds,
            TreeChangedNodeCache changedCache,
            IWorkspaceTreeHandler wkTreeHandler,
            out ErrorMessage error)
        {
            error = null;

            // The item already exists in the workspace, so the add is never applied. Directories
            // and files with matching content are dropped silently, and a file with different
            // content gets ItemAlreadyLoaded.
            WorkspaceTreeNode alreadyLoadedNode =
                wkTreeHandler.GetWorkspaceContentForItem(wkInfo, mount, added.ItemId);

            if (alreadyLoadedNode != null)
            {
                if (added.IsDirectory)
                    return false;

                if (!IsSameContent(alreadyLoadedNode, added))
                {
                    error = BuildErrorMessage(
                        mount,
                        added.Path,
                        BaseCommandsLocalization.Name.ItemAlreadyLoaded,
                        WorkspacePath.GetWorkspaceRelativePath(
                            wkInfo.ClientPath, alreadyLoadedNode.Name));
                }

                return false;
            }

            // The added item itself already has a pending local change.
            TreeChangedNode changedXlink = changedCache.GetChangedNode(
                mount.Mount.Id, added.ItemId);

            if (changedXlink != null)
            {
                // Marking the directory as discarded lets its children's adds report
                // ParentItemDiscarded instead of being dropped silently.
                if (added.IsDirectory && added.RevInfo != null)
                    discardedAddedItemIds.Add(added.RevInfo.ItemId);

                error = BuildErrorMessage(
                    mount,
                    added.Path,
                    BaseCommandsLocalization.Name.ItemAlreadyChanged,
                    changedCache.GetRelativeWkPath(changedXlink));

                return false;
            }

            // A parent that is deleted locally cannot receive the new child.
            changedXlink = changedCache.GetChangedNode(
               mount.Mount.Id, added.ParentItemId);

            if (changedXlink != null &&
                changedXlink.Deleted)
            {
                if (added.IsDirectory && added.RevInfo != null)
                    discardedAddedItemIds.Add(added.RevInfo.ItemId);

                error = BuildErrorMessage(mount,
                    added.Path,
                    BaseCommandsLocalization.Name.ParentItemDeleted,
                    changedCache.GetRelativeWkPath(changedXlink));

                return false;
            }

            // The parent was accepted earlier in this list, so it does not exist in the workspace
            // yet. The child is accepted and, if it is a directory, becomes a valid parent itself.
            if (validNewAddedItemIds.Contains(added.ParentItemId))
            {
                if (added.IsDirectory && added.RevInfo != null)
                    validNewAddedItemIds.Add(added.RevInfo.ItemId);

                return true;
            }

            // The parent is not in the workspace; this is reported only when the parent's own add
            // was discarded, otherwise the add is dropped silently.
            string itemCmPath = wkTreeHandler.GetItemCmPath(wkInfo, mount, added.ParentItemId);
            if (itemCmPath == null)
            {
                if (discardedAddedItemIds.Contains(added.ParentItemId))
                {
                    if (added.IsDirectory && added.RevInfo != null)
                        discardedAddedItemIds.Add(added.RevInfo.ItemId);

                    error = BuildErrorMessage(mount, added.Path,
                        BaseCommandsLocalization.Name.ParentItemDiscarded,
                        WorkspacePath.GetWorkspaceRelativePathFromCmPath(
                            mount.GetFullCmPath(added.Path), Path.DirectorySeparatorChar));
                }

                return false;
            }

            string parentPath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, itemCmPath, Path.DirectorySeparatorChar);

            // The parent exists, so look for a child already using the new name.
            WorkspaceTreeNode parentWkNode = wkTreeHandler.UnsafeGetInternalWorkspaceTreeNode(
                wkInfo, parentPath);

            string candidateName = Path.GetFileName(added.Path);
            WorkspaceTreeNode childSameName = GetChildByName(parentWkNode, candidateName);

            if (childSameName == null)
            {
                if (added.IsDirectory && added.RevInfo != null)
                    validNewAddedItemIds.Add(added.RevInfo.ItemId);

                return true;
            }

            // The same item with matching content means the add is already applied.
            if (IsSameContent(childSameName, added))
                return false;

            // From here on the add is rejected for a name clash, so a directory's children will be
            // rejected too.
            if (added.IsDirectory && added.RevInfo != null)
                discardedAddedItemIds.Add(added.RevInfo.ItemId);

            // The same path is used for a different item
            if (!IsSameItem(childSameName, added))
            {
                error = BuildErrorMessage(mount,
                    added.Path,
                    BaseCommandsLocalization.Name.ItemPathAlreadyUsed,
                    GetRelativeWkPath(wkInfo, parentPath, candidateName));

                return false;
            }

            // The same item holds that name but with different content.
            error = BuildErrorMessage(mount,
                added.Path,
                BaseCommandsLocalization.Name.ItemAlreadyLoaded,
                GetRelativeWkPath(wkInfo, parentPath, candidateName));

            return false;
        }

        static bool CanApplyDelete(
            MountPointWithPath mount,
            WorkspaceInfo wkInfo,
            Difference delete,
            TreeChangedNodeCache changedCache,
            IWorkspaceTreeHandler wkTreeHandler,
            out ErrorMessage error)
        {
            error = null;

            // An item that is not loaded has nothing to delete, so the delete is dropped silently.
            if (!wkTreeHandler.IsItemLoadedOnMountId(wkInfo, mount.Mount.Id, delete.ItemId))
                return false;

            TreeChangedNode changedNode = changedCache.GetChangedNode(
                mount.Mount.Id, delete.ItemId);

            // With no pending change the delete applies. If the item is already deleted locally
            // there is nothing left to do. Any other local change clashes and is reported.
            if (changedNode == null)
                return true;

            if (changedNode.Deleted)
                return false;

            error = BuildErrorMessage(
                mount,
                delete.Path,
                BaseCommandsLocalization.Name.DeleteItemAlreadyChanged,
                changedCache.GetRelativeWkPath(changedNode));

            return false;
        }

        static bool CanApplyMove(
            MountPointWithPath mount,
            WorkspaceInfo wkInfo,
            DiffMoved move,
            TreeChangedNodeCache changedCache,
            IWorkspaceTreeHandler wkTreeHandler,
            out ErrorMessage error)
        {
            error = null;

            // The item must be loaded or have a pending local change; otherwise the move is
            // dropped silently.
            if (!wkTreeHandler.IsItemLoadedOnMountId(wkInfo, mount.Id, move.ItemId) &&
                !changedCache.IsChanged(mount.Id, move.ItemId))
                return false;

            // When the destination parent is in the workspace, the destination name is checked
            // first.
            string itemCmPath = wkTreeHandler.GetItemCmPath(wkInfo, mount, move.DstParentItemId);

            if (itemCmPath != null)
            {
                string parentPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, itemCmPath, Path.DirectorySeparatorChar);

                WorkspaceTreeNode parentWkNode =
                    wkTreeHandler.UnsafeGetInternalWorkspaceTreeNode(wkInfo, parentPath);

                string candidateName = Path.GetFileName(move.Path);
                object itemIdSameName = GetItemId(GetChildByName(parentWkNode, candidateName));

                // The name is taken: if the taker is the moved item itself, the move is already
                // done and is dropped silently; otherwise it is reported as ItemPathAlreadyUsed.
                if (itemIdSameName != null)
                {
                    if (itemIdSameName.Equals(move.ItemId))
                        return false;

                    error = BuildErrorMessage(
                        mount,
                        move.Path,
                        BaseCommandsLocalization.Name.ItemPathAlreadyUsed,
                        WorkspacePath.
                        GetWorkspaceRelativePathFromCmPath(
                            WorkspacePath.CombineCmPath(itemCmPath, candidateName),
                            Path.DirectorySeparatorChar));

                    return false;
                }
            }

            TreeChangedNode changedNode = changedCache.GetChangedNode(
                mount.Id, move.ItemId);

            if (changedNode == null)
                return true;

            // Only a pending change flagged Normal or Copied lets the move through; any other
            // pending state is reported as MoveItemAlreadyChanged.
            if (changedNode.Normal || changedNode.Copied)
                return true;

            error = BuildErrorMessage(
                mount,
                move.Path,
                BaseCommandsLocalization.Name.MoveItemAlreadyChanged,
                changedCache.GetRelativeWkPath(changedNode));

            return false;
        }

        static bool CanApplyChange(
            MountPointWithPath mount,
            WorkspaceInfo wkInfo,
            Difference change,
            TreeChangedNodeCache changedCache,
            IWorkspaceTreeHandler wkTreeHandler,
            out ErrorMessage error)
        {
            error = null;

            TreeChangedNode changedNode = changedCache.GetChangedNode(
                mount.Mount.Id, change.ItemId);

            // A change to an item that is deleted locally is reported.
            if (changedNode != null && changedNode.Deleted)
            {
                error = BuildErrorMessage(
                    mount,
                    change.Path,
                    BaseCommandsLocalization.Name.ChangedItemAlreadyDeleted,
                    changedCache.GetRelativeWkPath(changedNode));

                return false;
            }

            WorkspaceTreeNode wcNode = wkTreeHandler.GetWorkspaceContentForItem(
                wkInfo, mount, change.ItemId);

            // The item is not loaded in the workspace, so the change is dropped silently.
            if (wcNode == null)
                return false;

            // Identical content with no file-system protection change means the change is already
            // present.
            if (!change.IsItemFSProtectionChanged &&
                IsSameContent(wcNode, change))
                return false;

            return true;
        }

        static ErrorMessage BuildErrorMessage(
            MountPointWithPath mount,
            string diffPath,
            BaseCommandsLocalization.Name key,
            string relativeWkPath)
        {
            // The error is keyed by the diff's full repository path; relativeWkPath fills the
            // localized message.
            return new ErrorMessage(mount.GetFullCmPath(diffPath), string.Format(
                BaseCommandsLocalization.GetString(key),
                relativeWkPath));
        }

        static string GetRelativeWkPath(
            WorkspaceInfo wkInfo,
            string parentPath,
            string itemName)
        {
            return WorkspacePath.GetWorkspaceRelativePath(
                wkInfo.ClientPath, Path.Combine(parentPath, itemName));
        }

        /// <summary>
        /// Returns the first child whose name PathHelper.IsSameName accepts, or null when the
        /// parent has no children.
        /// </summary>
        static WorkspaceTreeNode GetChildByName(
            WorkspaceTreeNode parent,
            string name)
        {
            if (!parent.HasChildren)
                return null;

            foreach(WorkspaceTreeNode child in parent.Children)
            {
                if (!PathHelper.IsSameName(child.Name, name))
                    continue;

                return child;
            }

            return null;
        }

        /// <summary>
        /// Returns the xlink's GUID for xlink nodes and the revision's item id otherwise, typed as
        /// object so either can be compared; returns null when there is no node.
        /// </summary>
        static object GetItemId(WorkspaceTreeNode node)
        {
            if (node == null)
                return null;

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return ((XlinkWorkspaceTreeNode)node).Xlink.GUID;

            return node.RevInfo.ItemId;
        }

        static bool IsSameItem(WorkspaceTreeNode node, Difference diff)
        {
            return diff.ItemId.Equals(GetItemId(node));
        }

        /// <summary>
        /// Xlink diffs match only xlink nodes holding the same xlink. Otherwise the item ids must
        /// match. A directory then matches, and a file matches on the same revision or when the
        /// workspace has it checked out from that revision: a diff at revision 10 matches a
        /// checked-out node whose ParentId is 10.
        /// </summary>
        static bool IsSameContent(WorkspaceTreeNode node, Difference diff)
        {
            if(diff is DiffXlinkChanged)
            {
                if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    return false;

                return DiffChangesetCmdImpl.IsSameXlink(
                    ((DiffXlinkChanged)diff).Xlink,
                    XlinkWorkspaceTreeNode.GetXlink(node));
            }

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return false;

            if (diff.RevInfo.ItemId != node.RevInfo.ItemId)
                return false;

            if (diff.IsDirectory)
                return true;

            if (diff.RevInfo.Id == node.RevInfo.Id)
                return true;

            if (!node.RevInfo.CheckedOut)
                return false;

            return diff.RevInfo.Id == node.RevInfo.ParentId;
        }
    }
}
