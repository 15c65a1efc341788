/*
 * Compares a workspace's loaded tree with the server's head tree and collects, for each mount, the
 * items to delete, move, change or add, plus file conflicts, error messages and the locally
 * changed items that get in the way. The public entry points build three caches (local tree, head
 * tree, pending local changes) and start a recursive depth-first walk over the local tree. For
 * each node, FindDifferences classifies the node, and the walk then descends into its children,
 * switching to a new mount whenever it passes through an xlink. Per-item decisions look up the
 * pending-changes cache to tell a real server change from a change already checked in, a blocked
 * one, or a conflict needing a base revision. The errors list and the InvolvedChangedItems set are
 * shared accumulators that every step fills as a side effect, and the per-mount results are
 * post-processed after the walk.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Explorer;
using Codice.LogWrapper;

namespace Codice.Client.GameUI.Update
{
    public static class OutOfDateCalculator
    {
        /// <summary>
        /// Flag values combine with bitwise OR and are tested with IsOptionSet, which requires
        /// every bit of the tested value to be present.
        /// </summary>
        [System.Flags]
        public enum Options
        {
            None = 0,
            /// <summary>
            /// When set, every directory with a revision is searched for new items; otherwise only
            /// directories listed as fully checked are searched.
            /// </summary>
            IsFullUpdate = (1 << 0),
            /// <summary>
            /// When set, a file changed both locally and on the server is reported as a conflict
            /// with a base revision instead of as an error.
            /// </summary>
            IsIncomingChanges = (1 << 1),
            /// <summary>
            /// Stops descent into children as soon as the result holds any out-of-date item,
            /// leaving the result incomplete.
            /// </summary>
            StopIfOutOfDateItemsFound = (1 << 2),
            /// <summary>
            /// Same early stop as the previous flag, triggered by any recorded conflict.
            /// </summary>
            StopIfConflictsFound = (1 << 3),
        }

        /// <summary>
        /// Yes/no query: the result is discarded after the check, so errors and involved items go
        /// into throwaway collections.
        /// </summary>
        public static bool HasOutOfDateItems(
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode headTree,
            TreeChangedNode changedTree,
            List<FullyCheckedDirectory> fullyCheckedDirs,
            Options options)
        {
            // Forcing the stop flag lets the walk quit early, which is fine here because only the
            // presence of an item matters, not the full list.
            options |= Options.StopIfOutOfDateItemsFound;
            OutOfDateItems outOfDateItems = CalculateOutOfDateItems(
                localTree, headTree, changedTree, fullyCheckedDirs,
                new List<ErrorMessage>(), new InvolvedChangedItems(), options);

            return outOfDateItems.HasOutOfDateItems();
        }

        public static OutOfDateItems CalculateOutOfDateItems(
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode headTree,
            TreeChangedNode changedTree,
            List<FullyCheckedDirectory> fullyCheckedDirs,
            List<ErrorMessage> errors,
            InvolvedChangedItems involvedChangedItems,
            Options options)
        {
            // The root mount comes from the local tree's repository spec, and the tree's Name is
            // used both as workspace path and as the root item path.
            MountPointWithPath mount = MountPointWithPath.BuildWorkspaceRootMountPoint(localTree.RepSpec);

            return CalculateOutOfDateItemsForMount(
                mount, localTree.Name,
                localTree, headTree, changedTree, fullyCheckedDirs,
                errors, involvedChangedItems, options);
        }

        /// <summary>
        /// Takes an explicit mount and workspace path, so a caller can compute updates for a
        /// subtree mounted somewhere other than the workspace root.
        /// </summary>
        public static OutOfDateItems CalculateOutOfDateItemsForMount(
            MountPointWithPath mount,
            string wksPath,
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode headTree,
            TreeChangedNode changedTree,
            List<FullyCheckedDirectory> fullyCheckedDirs,
            List<ErrorMessage> errors,
            InvolvedChangedItems involvedChangedItems,
            Options options)
        {
            // The local cache is lazy, while the head cache is built eagerly because head nodes
            // are looked up by item id for almost every local node.
            LazyConfigurationTreeNodeCache localTreeCache = new LazyConfigurationTreeNodeCache(localTree);
            ConfigurationTreeNodeCache headTreeCache = ConfigurationTreeNodeCache.Build(headTree, null);
            // Pending changes are indexed starting at the workspace root mount, and later lookups
            // pass the mount id of the node being compared.
            TreeChangedNodeCache changedCache = TreeChangedNodeCache.Build(MountPointId.WORKSPACE_ROOT, changedTree);

            OutOfDateItems result = CalculateOutOfDateItems(
                mount, wksPath, localTree.Name,
                localTreeCache, fullyCheckedDirs, errors, headTreeCache, changedCache,
                involvedChangedItems, options);

            // Filled by FilterMoves for each mount and then consumed by
            // FilterDeletesForFilteredMoves, so the two calls must stay in this order.
            List<DiffMoved> filteredMoves;

            foreach (OutOfDateItemsByMount item in result.GetOutOfDateItemsByMountList())
            {
                // The walk records a parent before its descendants, so reversing puts deleted
                // descendants ahead of their deleted parents.
                item.Deleted.Reverse();
                // Moves are filtered against the added items of the same mount; the moves that
                // were dropped come back through filteredMoves.
                item.Moved = OutOfDateItemsFilter.FilterMoves(
                    item.Mount.Id, localTreeCache, item.Moved, item.Added, out filteredMoves);
                // Deletes are then trimmed to match the moves that were filtered out in the
                // previous step.
                item.Deleted = OutOfDateItemsFilter.FilterDeletesForFilteredMoves(
                    item.Mount.Id, localTreeCache, filteredMoves, item.Deleted);
            }

            return result;
        }

        /// <summary>
        /// Incoming-changes mode is always on for a workspace; full-update mode is added only when
        /// its stored flag is enabled.
        /// </summary>
        public static Options GetOptionsForWorkspace(WorkspaceInfo wkInfo)
        {
            Options result = Options.IsIncomingChanges;

            if (FullUpdateFlagStorage.IsEnabled(wkInfo))
                result |= Options.IsFullUpdate;

            return result;
        }

        static OutOfDateItems CalculateOutOfDateItems(
            MountPointWithPath mount,
            string wksPath,
            string itemPath,
            LazyConfigurationTreeNodeCache localTreeCache,
            List<FullyCheckedDirectory> fullyCheckedDirs,
            List<ErrorMessage> errors,
            ConfigurationTreeNodeCache headTreeCache,
            TreeChangedNodeCache changedCache,
            InvolvedChangedItems involvedChangedItems,
            Options options)
        {
            // Environment.TickCount counts milliseconds, so the difference logged below is the
            // walk's elapsed time.
            int timeBefore = Environment.TickCount;

            OutOfDateItems result = new OutOfDateItems();

            ConfigurationTreeNode localTreeNode = localTreeCache.Tree;

            // One new-item searcher and one fully-checked-directory cache are shared by the whole
            // walk; the root starts with no parent and its item path equal to the workspace path.
            WalkOutOfDateItems(
                new SearchNewItemsInsideDirectory(
                    localTreeCache, changedCache, errors, involvedChangedItems),
                new FullyCheckedDirectoriesCache(fullyCheckedDirs),
                mount, localTreeNode, null, wksPath, itemPath,
                errors, headTreeCache, changedCache, involvedChangedItems, options, result);

            mLog.DebugFormat(
                "OutOfDateCalculator.CalculateOutOfDateItems in {0} ms",
                Environment.TickCount - timeBefore);

            return result;
        }

        /// <summary>
        /// Pre-order walk: the current node is compared first, and only afterwards are its children
        /// visited, each with the parent passed along for move and delete diffs.
        /// </summary>
        static void WalkOutOfDateItems(
            SearchNewItemsInsideDirectory newItemsSearcher,
            FullyCheckedDirectoriesCache fullyCheckedDirsCache,
            MountPointWithPath mount,
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            string wksPath,
            string itemPath,
            List<ErrorMessage> errors,
            ConfigurationTreeNodeCache headTreeCache,
            TreeChangedNodeCache changedCache,
            InvolvedChangedItems involvedChangedItems,
            Options options,
            OutOfDateItems result)
        {
            FindDifferences(
                newItemsSearcher,
                fullyCheckedDirsCache,
                mount, localNode, localParent,
                wksPath, itemPath,
                errors, headTreeCache, changedCache,
                involvedChangedItems, result, options);

            // Returning only leaves this frame, so siblings in the caller's loop are still
            // compared, but each one returns before descending.
            if (IsOptionSet(options, Options.StopIfOutOfDateItemsFound) && result.HasOutOfDateItems())
                return;

            if (IsOptionSet(options, Options.StopIfConflictsFound) && result.HasConflicts())
                return;

            if (!localNode.HasChildren)
                return;

            // Computed once per directory because all children share the same mount: the current
            // one, or the one an xlink opens.
            MountPointWithPath childrenMount = GetChildrenMount(
                mount, localNode, wksPath, itemPath);

            foreach (ConfigurationTreeNode childLocal in localNode.Children)
            {
                string currentWkPath = WorkspacePath.ConcatWorkspacePath(
                    itemPath, childLocal.Name);

                // An unresolved xlink child gets an error and is skipped together with its whole
                // subtree.
                if (IsUnresolvedXlink(childLocal, localNode, headTreeCache))
                {
                    errors.Add(BuildErrorMessage(currentWkPath,
                        BaseCommandsLocalization.Name.GameuiOutOfDateUnresolvedXlink,
                        WorkspacePath.ClientToCM(currentWkPath, wksPath)));
                    continue;
                }

                WalkOutOfDateItems(
                    newItemsSearcher,
                    fullyCheckedDirsCache,
                    childrenMount,
                    childLocal,
                    localNode,
                    wksPath,
                    currentWkPath,
                    errors,
                    headTreeCache,
                    changedCache,
                    involvedChangedItems,
                    options,
                    result);
            }
        }

        /// <summary>
        /// A plain node keeps the parent's mount; an xlink node starts its own mount, rooted at the
        /// node's repository path within the workspace.
        /// </summary>
        static MountPointWithPath GetChildrenMount(
            MountPointWithPath mount,
            ConfigurationTreeNode node,
            string wksPath,
            string nodePath)
        {
            if (node.Xlink == null)
                return mount;

            return new MountPointWithPath(
                node.Mount, WorkspacePath.CmPathFromWorkspacePath(nodePath, wksPath));
        }

        /// <summary>
        /// False for non-xlinks and for xlinks with no head counterpart; otherwise the head xlink's
        /// own flag decides, and a head node that is not an xlink counts as unresolved only when it
        /// has no revision.
        /// </summary>
        private static bool IsUnresolvedXlink(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParentNode,
            ConfigurationTreeNodeCache headTreeCache)
        {
            if (localNode == null || localNode.Xlink == null)
                return false;

            ConfigurationTreeNode headNode = GetHeadXlinkNode(
                localNode,
                localParentNode,
                headTreeCache);

            if (headNode == null)
                return false;

            if (headNode.Xlink != null)
                return headNode.Xlink.IsUnresolved;

            return headNode.RevInfo == null;
        }

        /// <summary>
        /// Cases run in a fixed order: local adds are skipped, missing head nodes become deletes,
        /// then moves and xlink changes are recorded, after which files and directories take
        /// separate paths. A move does not end the method, so the same item can be both moved and
        /// changed.
        /// </summary>
        static void FindDifferences(
            SearchNewItemsInsideDirectory newItemsSearcher,
            FullyCheckedDirectoriesCache fullyCheckedDirsCache,
            MountPointWithPath mount,
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            string wksPath,
            string itemPath,
            List<ErrorMessage> errors,
            ConfigurationTreeNodeCache headTreeCache,
            TreeChangedNodeCache changedCache,
            InvolvedChangedItems involvedChangedItems,
            OutOfDateItems result,
            Options options)
        {
            // Local adds have no head counterpart, and their children are still walked by the
            // caller.
            if (IsLocalAdd(localNode))
                return;

            // Head nodes are matched by mount id and item id, not by path, so renamed or moved
            // items are still found.
            ConfigurationTreeNode headNode = GetHeadNodeForItem(localNode, headTreeCache);

            // No head node means either the item is gone on the server or the local node has no
            // revision; CanApplyDeleted rejects the latter and locally changed items, which are
            // recorded as involved instead of deleted.
            if (headNode == null)
            {
                if (!CanApplyDeleted(localNode, itemPath, errors, changedCache))
                {
                    involvedChangedItems.Add(mount.Id, localNode.ItemId);
                    return;
                }

                result.AddDeleted(
                    mount, BuildDeleteDiff(localNode, localParent,
                    GetMountRelativeCmPath(mount, wksPath, itemPath)));
                return;
            }

            if (IsMoved(localNode, localParent, headNode,
                    itemPath, errors, headTreeCache, changedCache, involvedChangedItems))
            {
                result.AddMoved(
                    mount, BuildMoveDiff(localNode, localParent, headNode,
                    GetMountRelativeCmPath(mount, wksPath, itemPath), headTreeCache));
            }

            // An xlink needs a diff when its target changed on the server or only its file-system
            // protection differs.
            if (localNode.IsXlink)
            {
                bool bIsXlinkChangedOnServer =
                    XlinkChangedChecker.IsChanged(
                        localNode.Xlink, headNode.Xlink);

                if (bIsXlinkChangedOnServer ||
                    localNode.ItemFsProtection != headNode.ItemFsProtection)
                {
                    result.AddChanged(
                        mount, BuildXlinkChangedDiff(localNode, localParent, headNode,
                        GetMountRelativeCmPath(mount, wksPath, itemPath),
                        bIsXlinkChangedOnServer));
                }
            }

            if (!localNode.IsDirectory)
            {
                // A non-directory xlink has already been handled above and has no file content to
                // compare.
                if (localNode.IsXlink)
                    return;

                RevisionInfo baseRev;

                // The returned value says whether head has content to apply; baseRev is set only
                // for a conflict in incoming-changes mode.
                if (!IsFileContentChangedOnServer(
                        localNode, headNode, itemPath,
                        errors, changedCache, involvedChangedItems,
                        IsOptionSet(options, Options.IsIncomingChanges), out baseRev))
                {
                    // No content change, so only a protection change can still produce a diff.
                    if (!IsFileFsProtectionChangedOnServer(localNode, headNode, changedCache))
                        return;

                    // A local pending change on the item is recorded as involved even when only
                    // protection is updated.
                    if (changedCache.IsChanged(mount.Id, localNode.ItemId))
                        involvedChangedItems.Add(mount.Id, localNode.ItemId);

                    result.AddChanged(mount,
                        BuildChangedFsProtectionOnly(localNode, localParent, headNode,
                        GetMountRelativeCmPath(mount, wksPath, itemPath)));
                    return;
                }

                // A null base means a plain server change with nothing local to merge against.
                if (baseRev == null)
                {
                    if (changedCache.IsChanged(mount.Id, localNode.ItemId))
                        involvedChangedItems.Add(mount.Id, localNode.ItemId);

                    result.AddChanged(mount, BuildFileChangedDiff(
                        localNode, localParent, headNode,
                        GetMountRelativeCmPath(mount, wksPath, itemPath)));
                    return;
                }

                // The conflict uses the full repository path rather than the mount-relative path
                // used by the other diffs, paired with the head revision and the local base
                // revision.
                result.AddFileConflict(mount, headNode.RevInfo, baseRev,
                    WorkspacePath.CmPathFromWorkspacePath(itemPath, wksPath));
                return;
            }

            // Directory protection changes are reported directly, without checking pending local
            // changes as files do.
            if (!localNode.IsXlink &&
                localNode.ItemFsProtection != headNode.ItemFsProtection)
            {
                result.AddChanged(mount,
                    BuildChangedFsProtectionOnly(localNode, localParent, headNode,
                    GetMountRelativeCmPath(mount, wksPath, itemPath)));
            }

            // Directories without a revision (not yet on the server) cannot contain new server
            // items.
            if (localNode.RevInfo == null)
                return;

            // Outside full-update mode, only directories listed as fully checked are searched for
            // new items.
            if (!IsOptionSet(options, Options.IsFullUpdate) &&
                !fullyCheckedDirsCache.IsFullyCheckedDirectory(localNode))
                return;

            string addedRelPath = GetMountRelativeCmPath(mount, wksPath, itemPath);
            MountPointWithPath addedMountPoint = mount;

            // For an xlinked directory, new items are searched in the xlink's own mount, rooted at
            // the xlink's full path, so the relative path becomes the mount root.
            if (localNode.IsXlink)
            {
                addedMountPoint = new MountPointWithPath(
                    localNode.Mount,
                    mount.GetFullCmPath(addedRelPath));

                addedRelPath = "/";
            }

            newItemsSearcher.AddNewItems(
                addedMountPoint,
                localNode, headNode, addedRelPath, result);
        }

        /// <summary>
        /// First tries a direct lookup by the local node's mount and item id. If that fails, it
        /// scans the head children of the local parent for an xlink with the same GUID. Returns
        /// null when the parent has no revision or no head counterpart.
        /// </summary>
        static ConfigurationTreeNode GetHeadXlinkNode(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParentNode,
            ConfigurationTreeNodeCache headTreeCache)
        {
            if (localNode.RevInfo != null)
            {
                ConfigurationTreeNode headXlink =
                    headTreeCache.GetConfigurationNode(
                        localNode.Mount.Id, localNode.RevInfo.ItemId);

                if (headXlink != null)
                    return headXlink;
            }

            if (localParentNode.RevInfo == null)
                return null;

            ConfigurationTreeNode xlinkParentNode =
                headTreeCache.GetConfigurationNode(
                    localParentNode.Mount.Id, localParentNode.RevInfo.ItemId);

            if (xlinkParentNode == null || !xlinkParentNode.HasChildren)
                return null;

            foreach (ConfigurationTreeNode currentNode in xlinkParentNode.Children)
            {
                if (currentNode.Xlink == null)
                    continue;

                if (currentNode.Xlink.GUID == localNode.Xlink.GUID)
                    return currentNode;
            }

            return null;
        }

        /// <summary>
        /// A node with no revision cannot be deleted; otherwise the delete is refused when the item
        /// has a pending local change, and that refusal adds an error.
        /// </summary>
        static bool CanApplyDeleted(
            ConfigurationTreeNode localNode,
            string wkPath,
            List<ErrorMessage> errors,
            TreeChangedNodeCache changedCache)
        {
            if (localNode.RevInfo == null)
                return false;

            string error;
            if (!CanApplyDeleteOperation.IsApplicable(localNode.Mount.Id,
                    localNode.RevInfo.ItemId, changedCache, out error))
            {
                errors.Add(new ErrorMessage(wkPath, error));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when head holds file content the workspace should take, and false when
        /// there is nothing new, when the change is already in head, or when a local change blocks
        /// it outside incoming-changes mode.
        /// </summary>
        static bool IsFileContentChangedOnServer(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode headNode,
            string wkPath,
            List<ErrorMessage> errors,
            TreeChangedNodeCache changedCache,
            InvolvedChangedItems involvedChangedItems,
            bool bIsIncomingChanges,
            out RevisionInfo baseRev)
        {
            // Default null, so every return except the incoming-changes conflict path reports a
            // plain change.
            baseRev = null;

            // There isn't a new revision in the server for that item
            if (AreSameRevision(localNode.RevInfo, headNode.RevInfo))
                return false;

            // localNode.RevInfo is non-null here, because the head node was found through it.
            TreeChangedNode changedNode = changedCache.GetChangedNode(
                localNode.Mount.Id, localNode.RevInfo.ItemId);

            // The revision of the node in head tree
            // has not been affected by user changes
            if (changedNode == null)
                return true;

            // The node was changed and checked in to a new revision
            // whose changes are already in the head tree. Nothing to do.
            if (AreSameRevision(changedNode.RevInfo, headNode.RevInfo))
                return false;

            // Also a case for checked in changes:
            // - Take xx.cs
            // - Modify it on the client
            // - Move it on the client    -> revInfo changes
            // - Check it in on the client -> replaced revInfo changes to the new one
            // => in changedCache, the node revInfo is the previous one, but the
            // replacedRevInfo is the new one.
            // Because of that, it's in the head tree and we must do nothing.
            if (changedNode.Replaced &&
                AreSameRevision(changedNode.ReplacedRevInfo, headNode.RevInfo))
            {
                return false;
            }

            // The node was moved but not checked in. This acts as
            // if the node was NOT changed and the server version needs to be applied
            if (changedNode.Moved && !changedNode.CheckedOut)
                return true;

            // Saving mergeid because ReverseMerge will remove changedNode
            involvedChangedItems.Add(localNode.Mount.Id, changedNode.ItemId);

            // On Incoming changes we want to resolve the conflict without previous merges
            if (bIsIncomingChanges)
            {
                // The local change's revision becomes the merge base, so the caller records a
                // conflict instead of a plain change.
                baseRev = changedNode.RevInfo;
                return true;
            }

            // In a full updated the modified items are not updated
            errors.Add(BuildErrorMessage(
                wkPath,
                BaseCommandsLocalization.Name.ItemAlreadyChanged,
                changedCache.GetRelativeWkPath(changedNode)));

            // Outside incoming-changes mode the locally modified file is left alone; the caller
            // then still checks for a protection-only change.
            return false;
        }

        /// <summary>
        /// Same decision sequence as the content check, applied to file-system protection; it
        /// records no errors and no involved items.
        /// </summary>
        static bool IsFileFsProtectionChangedOnServer(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode headNode,
            TreeChangedNodeCache changedCache)
        {
            // The fs protection of the node in head tree has not been affected
            if (localNode.ItemFsProtection == headNode.ItemFsProtection)
                return false;

            TreeChangedNode changedNode = changedCache.GetChangedNode(
                localNode.Mount.Id, localNode.RevInfo.ItemId);

            // The revision of the node in head tree
            // has not been affected by user changes
            if (changedNode == null)
                return true;

            // The node fs protection was changed and checked in
            // so the new fsprotection is in the head tree. Nothing to do.
            if (changedNode.ItemFSProtection == headNode.ItemFsProtection)
                return false;

            // On checkin the ItemFSProtection is changed to new value.
            // Check the replaced value
            if (changedNode.IsReplacedFsProtection &&
                changedNode.ReplacedFsProtection == headNode.ItemFsProtection)
                return false;

            // The node was moved but not checked in. This acts as
            // if the node was NOT changed and the server version needs to be applied
            if (changedNode.Moved && !changedNode.CheckedOut)
                return true;

            // In a full updated the modified items are not updated
            return false;
        }

        /// <summary>
        /// A move means the head parent or name differs from the local one and the item's pending
        /// changes allow applying it. A refusal with no error text is silent, for example when
        /// nothing actually moved.
        /// </summary>
        static bool IsMoved(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            ConfigurationTreeNode headNode,
            string wkPath,
            List<ErrorMessage> errors,
            ConfigurationTreeNodeCache headTreeCache,
            TreeChangedNodeCache changedCache,
            InvolvedChangedItems involvedChangedItems)
        {
            // The root node has no parent and so cannot be moved.
            if (localParent == null)
                return false;

            ConfigurationTreeNode headParent = headTreeCache.GetParent(headNode);

            // Parent item ids are compared below, and those ids are only meaningful within a
            // single mount.
            CmAssert.AssertAreEqual(
                localParent.Mount.Id, headParent.Mount.Id,
                "The parents must be in the same mount.");

            string error;
            if (CanApplyMoveOperation.IsApplicable(
                    localNode.Mount.Id,
                    localNode.RevInfo.ItemId,
                    localNode.Name,
                    localParent.RevInfo.ItemId,
                    headParent.RevInfo.ItemId,
                    headNode.Name,
                    changedCache,
                    involvedChangedItems,
                    out error))
            {
                return true;
            }

            // A null error means "not a move" rather than "move blocked", so no message is added.
            if (error != null)
                errors.Add(new ErrorMessage(wkPath, error));

            return false;
        }

        /// <summary>
        /// The localized template gets the path as its only format argument.
        /// </summary>
        static ErrorMessage BuildErrorMessage(string wkPath,
            BaseCommandsLocalization.Name key, string messagePath)
        {
            return new ErrorMessage(wkPath,
                string.Format(BaseCommandsLocalization.GetString(key),
                messagePath));
        }

        /// <summary>
        /// Returns null both for nodes without a revision and for items that no longer exist in
        /// head.
        /// </summary>
        static ConfigurationTreeNode GetHeadNodeForItem(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNodeCache headTreeCache)
        {
            // If the item is a local add it doesn't exist in the head tree
            if (localNode.RevInfo == null)
                return null;

            return headTreeCache.GetConfigurationNode(
                localNode.Mount.Id, localNode.RevInfo.ItemId);
        }

        /// <summary>
        /// A negative item id marks a pending local add: for example ItemId -3 returns true, and a
        /// node with no RevInfo returns false, leaving that case to GetHeadNodeForItem.
        /// </summary>
        static bool IsLocalAdd(ConfigurationTreeNode node)
        {
            // A changed node is not present on head tree if the revision id
            // is negative
            return node.RevInfo != null && node.RevInfo.ItemId < 0;
        }

        /// <summary>
        /// Converts the workspace path to a repository path, then makes it relative to the mount,
        /// because diffs are stored per mount.
        /// </summary>
        static string GetMountRelativeCmPath(
            MountPointWithPath mount,
            string workspacePath,
            string itemPath)
        {
            string cmPath = WorkspacePath.CmPathFromWorkspacePath(itemPath, workspacePath);
            return mount.GetRelativeCmPath(cmPath);
        }

        /// <summary>
        /// A null revision on either side never counts as the same; revisions are compared by
        /// revision Id, not by item id.
        /// </summary>
        static bool AreSameRevision(
            RevisionInfo localRev,
            RevisionInfo headRev)
        {
            if (localRev == null || headRev == null)
                return false;

            return localRev.Id == headRev.Id;
        }

        /// <summary>
        /// Xlinks get an xlink diff carrying their revision so the link data is kept; every delete
        /// diff carries the local parent's item id.
        /// </summary>
        static DiffChanged BuildDeleteDiff(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            string cmPath)
        {
            if (localNode.IsXlink)
            {
                DiffXlinkChanged diffXlink = new DiffXlinkChanged(
                    localNode.Xlink,
                    localNode.ItemFsProtection,
                    cmPath,
                    localParent.RevInfo.ItemId,
                    Difference.DiffNodeStatus.Deleted);

                diffXlink.SetRevisionInfo(localNode.RevInfo);
                return diffXlink;
            }

            return new DiffChanged(
                localNode.RevInfo,
                localNode.ItemFsProtection,
                cmPath,
                localParent.RevInfo.ItemId,
                Difference.DiffNodeStatus.Deleted);
        }

        /// <summary>
        /// Head revision and protection form the new state; the local ones are kept as the previous
        /// state.
        /// </summary>
        static DiffChanged BuildFileChangedDiff(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            ConfigurationTreeNode headNode,
            string cmPath)
        {
            return new DiffChanged(
                headNode.RevInfo,
                headNode.ItemFsProtection,
                cmPath,
                localParent.RevInfo.ItemId,
                Difference.DiffNodeStatus.Changed,
                localNode.RevInfo,
                localNode.ItemFsProtection);
        }

        /// <summary>
        /// When the xlink target changed, the head xlink is the new state and the local one the
        /// previous; for a protection-only change the local xlink stays, with no previous xlink.
        /// The revision attached follows the same choice.
        /// </summary>
        static DiffChanged BuildXlinkChangedDiff(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            ConfigurationTreeNode headNode,
            string cmPath,
            bool bIsXlinkChangedOnServer)
        {
            DiffXlinkChanged diffXlink = new DiffXlinkChanged(
                bIsXlinkChangedOnServer ? headNode.Xlink : localNode.Xlink,
                headNode.ItemFsProtection,
                cmPath, localParent.RevInfo.ItemId,
                Difference.DiffNodeStatus.Changed,
                bIsXlinkChangedOnServer ? localNode.Xlink : null,
                localNode.ItemFsProtection);

            diffXlink.SetRevisionInfo(
                bIsXlinkChangedOnServer ? headNode.RevInfo : localNode.RevInfo);

            return diffXlink;
        }

        /// <summary>
        /// The source path is the local mount-relative path; the destination path and parent id
        /// come from the head tree.
        /// </summary>
        static DiffMoved BuildMoveDiff(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            ConfigurationTreeNode headNode,
            string sourcePath,
            ConfigurationTreeNodeCache headTreeCache)
        {
            ConfigurationTreeNode headParent = headTreeCache.GetParent(headNode);

            string dstPath = headTreeCache.GetMountRelativeCmPath(headNode);

            return new DiffMoved(
                localNode.RevInfo,
                localNode.ItemFsProtection,
                sourcePath,
                localParent.RevInfo.ItemId,
                dstPath,
                headParent.RevInfo.ItemId);
        }

        /// <summary>
        /// The revision stays the local one, while protection moves from the local value to the
        /// head value.
        /// </summary>
        static DiffChanged BuildChangedFsProtectionOnly(
            ConfigurationTreeNode localNode,
            ConfigurationTreeNode localParent,
            ConfigurationTreeNode headNode,
            string cmPath)
        {
            return new DiffChanged(
                localNode.RevInfo,
                headNode.ItemFsProtection,
                cmPath,
                localParent.RevInfo.ItemId,
                Difference.DiffNodeStatus.Changed,
                null,
                localNode.ItemFsProtection);
        }

        /// <summary>
        /// Every bit of optionToCheck must be set: with options 3 (IsFullUpdate|IsIncomingChanges),
        /// checking IsFullUpdate gives 3&amp;1=1, so true; checking None always gives true.
        /// </summary>
        public static bool IsOptionSet(Options options, Options optionToCheck)
        {
            return ((options & optionToCheck) == optionToCheck);
        }

        /// <summary>
        /// Same formatting as BuildErrorMessage, returned as a bare string for the out-parameter
        /// errors.
        /// </summary>
        static string GetErrorString(
            BaseCommandsLocalization.Name key, string messagePath)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(key), messagePath);
        }

        private static class CanApplyDeleteOperation
        {
            /// <summary>
            /// A delete is allowed only when the item has no pending local change; otherwise the
            /// error names that change's workspace-relative path.
            /// </summary>
            internal static bool IsApplicable(
                MountPointId mountId,
                long itemId,
                TreeChangedNodeCache changedCache,
                out string error)
            {
                error = null;

                string relativeWkPath;
                if (!changedCache.IsChanged(mountId, itemId, out relativeWkPath))
                    return true;

                error = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UnloadItemAlreadyChanged),
                    relativeWkPath);

                return false;
            }
        }

        private static class CanApplyMoveOperation
        {
            /// <summary>
            /// Returns false with no error when the item did not really move. It returns false with
            /// an error when the destination name is taken by a local change, or when the item
            /// itself has a change other than normal or copied; the blocking item is then added to
            /// the involved items.
            /// </summary>
            internal static bool IsApplicable(
                MountPointId mountId,
                long itemId,
                string currentName,
                long currentParentItemId,
                long dstParentItemId,
                string dstName,
                TreeChangedNodeCache changedCache,
                InvolvedChangedItems involvedChangedItems,
                out string error)
            {
                error = null;

                // Same location in head and workspace, directly or through a pending move, means
                // there is nothing to move.
                if (HasSameParentAndNameInHeadAndWorkspace(
                        mountId, itemId,
                        currentName, currentParentItemId,
                        dstParentItemId, dstName, changedCache))
                {
                    return false;
                }

                TreeChangedNode changedNodeWithDstName;
                // Another pending change already uses the destination name under the destination
                // parent, so applying the move would collide.
                if (changedCache.IsNameUsedByChanged(
                    dstName, mountId, dstParentItemId, out changedNodeWithDstName))
                {
                    involvedChangedItems.Add(mountId, changedNodeWithDstName.ItemId);
                    error = GetErrorString(
                        BaseCommandsLocalization.Name.ItemPathAlreadyUsedByChange,
                        changedCache.GetRelativeWkPath(changedNodeWithDstName));
                    return false;
                }

                // changedNode can be null if it wasn't checked in.
                TreeChangedNode changedNode = changedCache.GetChangedNode(
                    mountId, itemId);

                // Untouched in local workspace
                if (changedNode == null)
                    return true;

                // Changes can be applied to normal (undone) or just copied items.
                if (changedNode.Normal || changedNode.Copied)
                    return true;

                involvedChangedItems.Add(mountId, changedNode.ItemId);
                error = GetErrorString(
                    BaseCommandsLocalization.Name.MoveItemAlreadyChanged,
                    changedCache.GetRelativeWkPath(changedNode));
                return false;
            }

            /// <summary>
            /// True when parent id and name already match head, or when the item is the target of a
            /// pending move whose source parent and name match head, meaning the server simply
            /// still has the pre-move location.
            /// </summary>
            static bool HasSameParentAndNameInHeadAndWorkspace(
                MountPointId mountId,
                long itemId,
                string localName,
                long localParentItemId,
                long headParentItemId,
                string headName,
                TreeChangedNodeCache changedCache)
            {
                if (localParentItemId.Equals(headParentItemId)
                    && localName == headName)
                {
                    return true;
                }

                // It's a move pending to checkin
                TreeChangedNode treeNode = changedCache.GetChangedNode(mountId, itemId);
                // Only the destination side of a pending move is checked.
                if (treeNode == null || !treeNode.MovedDst)
                    return false;

                // The source is reachable only through a moved-node instance, so any other node
                // type counts as not matching.
                if (treeNode as TreeMovedNode == null)
                    return false;

                TreeMovedNode sourceNode = ((TreeMovedNode)treeNode).GetSource();
                if (sourceNode == null || sourceNode.Parent == null || sourceNode.Parent.RevInfo == null)
                    return false;

                return sourceNode.Parent.RevInfo.ItemId.Equals(headParentItemId)
                    && sourceNode.Name == headName;
            }
        }

        // Brings a list of changed items that are involved in the merge, e.g
        // there are changes in the repository for that item, or they are not
        // stable so they can't be applied, etc.
        public class InvolvedChangedItems
        {
            /// <summary>
            /// Sums the per-mount sets, so an item id added twice under one mount counts once,
            /// while the same id under two mounts counts twice.
            /// </summary>
            public int Count()
            {
                int count = 0;
                foreach (HashSet<object> ids in mItems.Values)
                    count += ids.Count;

                return count;
            }

            /// <summary>
            /// False for an unknown mount as well as for an unknown item.
            /// </summary>
            public bool Contains(MountPointId mountId, object itemId)
            {
                HashSet<object> itemIds;
                if (!mItems.TryGetValue(mountId, out itemIds))
                    return false;

                return itemIds.Contains(itemId);
            }
            /// <summary>
            /// Creates the mount's set on first use; adding a duplicate id leaves the set
            /// unchanged.
            /// </summary>
            internal void Add(MountPointId mountId, object itemId)
            {
                HashSet<object> ids;
                if (!mItems.TryGetValue(mountId, out ids))
                {
                    ids = new HashSet<object>();
                    mItems.Add(mountId, ids);
                }
                ids.Add(itemId);
            }

            /// <summary>
            /// Keyed by mount id because item ids only identify an item within a single mount.
            /// </summary>
            Dictionary<MountPointId, HashSet<object>> mItems =
                new Dictionary<MountPointId, HashSet<object>>();
        }

        /// <summary>
        /// Logger named "Update", used here only for the walk timing.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
