/*
 * Reverts a workspace item, or the directory tree under it, to another revision of the same item.
 * It first works out every change that requires, then applies those changes. RevertCmdImpl.Revert
 * checks the request and the pending changes, locks the workspace, and loads the loaded and target
 * trees. It hands them to RevertInfoCalculator.GetRevertInfo, which walks both trees breadth-first
 * and fills one MountRevertInfo per mount: the starting mount first, then one for each writable
 * xlink it meets. Revert applies each plan inside a main workspace transaction, in this order:
 * lock files, delete, download and copy, edit or create xlinks, check out. LockCandidates gathered
 * across mounts let a failure unlock what was locked before the transaction is rolled back, and
 * the workspace lock is released in every case.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Command that applies a revert; the notifier given to the base is reused for the checkout run
    /// at the end of each mount.
    /// </summary>
    internal class RevertCmdImpl : CmdImpl
    {
        public RevertCmdImpl(Codice.Client.Commands.ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// Entry point without a revision spec, so the target tree is loaded from cmRevInfo's item
        /// id and changeset.
        /// </summary>
        public void Revert(
            string path,
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RevisionInfo wkRevInfo,
            Codice.CM.Common.RevisionInfo cmRevInfo,
            string spec)
        {
            Revert(path, wkInfo, wkRevInfo, cmRevInfo, null, spec);
        }

        /// <summary>
        /// The three argument checks, the pending-change check and the cloak check all run before
        /// the workspace lock is taken, so a rejected or cloaked path leaves nothing to undo. A
        /// cloaked path returns with no error and no changes. When cmRevSpec is given, it selects
        /// the target tree instead of cmRevInfo; cmRevInfo is still used for the item and revision
        /// checks.
        /// </summary>
        internal void Revert(
            string path,
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RevisionInfo wkRevInfo,
            Codice.CM.Common.RevisionInfo cmRevInfo,
            Codice.CM.Common.RevSpec cmRevSpec,
            string spec)
        {
            if (Codice.Client.Common.PathHelper.IsSamePath(path, wkInfo.ClientPath))
                throw new Codice.CM.Common.CmException("CANT_REVERT_ROOT_ITEM");

            // A revert moves one item to another of its own revisions, so a revision of a
            // different item is rejected; the same revision id is then rejected because there
            // would be nothing to change.
            if (wkRevInfo.ItemId != cmRevInfo.ItemId)
                throw new Codice.Client.Common.CmClientException(
                    "CANT_REVERT_TO_DIFFERENT_ITEM",
                    spec);

            if (wkRevInfo.Id == cmRevInfo.Id)
                throw new Codice.Client.Common.CmClientException(
                    "REVERT_TO_CURRENT_REV",
                    spec);

            // Fails if any pending change under path is one the revert may not overwrite; see
            // IsValidChange for the accepted kinds.
            CheckValidWkRev(wkInfo, path);

            if (IsCloaked(wkInfo, path))
                return;

            Codice.Client.Commands.MountPointWithPath mount = GetMountPoint(path);

            Codice.CM.Common.RepositoryInfo repInfo =
                Codice.Client.Common.RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

            // From here on, the finally below releases the workspace lock whatever fails,
            // including the tree loading that precedes the transaction.
            Codice.CM.WorkspaceServer.TransactionManager.Get().LockWorkspace(
                wkInfo, Codice.CM.Common.LockingOperationType.Revert);

            try
            {
                // The loaded tree is the workspace's current revision; the calculator compares it
                // with the target to decide what to copy, delete or leave alone.
                Codice.CM.Common.Tree.TreeNode loadedTree =
                    GetRevisionTreeNode(repInfo, wkRevInfo);

                Codice.CM.Common.Tree.TreeNode targetTree = cmRevSpec != null 
                    ? GetRevisionTreeNode(repInfo, cmRevSpec) 
                    : GetRevisionTreeNode(repInfo, cmRevInfo);
                
                List<Codice.Client.BaseCommands.Revert.MountRevertInfo> mountsInfo =
                    Codice.Client.BaseCommands.Revert.RevertInfoCalculator.GetRevertInfo(
                        wkInfo.ClientPath,
                        mount,
                        path,
                        loadedTree,
                        targetTree,
                        new Codice.Client.Common.FsReader(),
                        new Codice.Client.BaseCommands.Revert.RevertInfoXlinkResolver());

                // The transaction is opened only after the plan is computed, so errors in tree or
                // xlink lookups leave no transaction to roll back.
                Codice.CM.WorkspaceServer.TransactionManager.Get().CreateMainWorkspaceTransaction(
                    wkInfo, Codice.CM.Common.LockingOperationType.Revert);

                try
                {
                    // Gathers the file paths and revisions locked across all mounts, so the catch
                    // below can unlock every lock taken so far, not just those of the mount that
                    // failed.
                    Codice.Client.BaseCommands.Revert.LockCandidates unlockCandidates =
                        new Codice.Client.BaseCommands.Revert.LockCandidates();

                    try
                    {
                        // One downloader is shared by all mounts; each mount's CopyMountItems
                        // flushes it with DownloadPending before registering the copies.
                        Codice.Client.BaseCommands.Merge.IMergeDownloader downloader =
                            Codice.Client.BaseCommands.Merge.BuildMergeDownloader.ForWorkspace(
                                wkInfo,
                                ReadOnlySetter.CreateForWorkspace(wkInfo),
                                null);

                        // Mounts run in list order: the starting mount first, then xlinked mounts
                        // in the order the calculator found them.
                        foreach (Codice.Client.BaseCommands.Revert.MountRevertInfo mountInfo in mountsInfo)
                            RevertMount(wkInfo, mountInfo, unlockCandidates, downloader);

                        Codice.CM.WorkspaceServer.TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);
                    }
                    catch
                    {
                        // Unlocking runs before the rollback in the outer catch, and both rethrow,
                        // so the caller still receives the original exception.
                        UnLockItems(wkInfo, unlockCandidates);
                        throw;
                    }
                }
                catch
                {
                    Codice.CM.WorkspaceServer.TransactionManager.Get().RollbackMainWorkspaceTransaction(wkInfo);
                    throw;
                }
            }
            finally
            {
                Codice.CM.WorkspaceServer.TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Applies one mount's plan. Locks are taken before any file is touched and are recorded in
        /// unlockCandidates at once. Deletions run before copies because the calculator can
        /// schedule a deletion and a new item at the same path when an item turns into an xlink or
        /// back. Checkout of the locked paths comes last.
        /// </summary>
        private void RevertMount(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.Revert.MountRevertInfo mountRevertInfo,
            Codice.Client.BaseCommands.Revert.LockCandidates unlockCandidates,
            Codice.Client.BaseCommands.Merge.IMergeDownloader downloader)
        {
            Codice.Client.BaseCommands.Revert.LockCandidates mountLockCandidates =
                GetLockCandidates(mountRevertInfo);

            LockItems(wkInfo, mountLockCandidates, unlockCandidates);

            DeleteItems(wkInfo, mountRevertInfo.DeletedItemPaths);

            CopyMountItems(mountRevertInfo, downloader);

            // Only files are checked out here, because directories never enter the lock
            // candidates.
            CheckoutLockCandidates(mountLockCandidates.Paths, mCmdNotifier);
        }

        /// <summary>
        /// Walks every changed node under path breadth-first and throws on the first one
        /// IsValidChange rejects. No changed node means nothing is pending, so the check passes.
        /// The error names the reverted path, not the node that failed.
        /// </summary>
        static void CheckValidWkRev(
            Codice.CM.Common.WorkspaceInfo wkInfo, string path)
        {
            Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler =
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler();

            Codice.Client.Commands.Tree.TreeChangedNode chgNode =
                wkTreeHandler.GetChangedNodeForPath(wkInfo, path);

            if (chgNode == null)
                return;

            // A leaf needs only its own check; the queue is used only when there are descendants
            // to visit.
            if (!chgNode.HasChildren)
            {
                if (!IsValidChange(wkInfo, chgNode))
                    throw new Codice.CM.Common.CmException(
                        "ELEMENT_IS_NOT_CI", path);
                return;
            }

            Queue<Codice.Client.Commands.Tree.TreeChangedNode> pendingCheckNodes =
                new Queue<Codice.Client.Commands.Tree.TreeChangedNode>();

            pendingCheckNodes.Enqueue(chgNode);

            while (pendingCheckNodes.Count > 0)
            {
                Codice.Client.Commands.Tree.TreeChangedNode node = pendingCheckNodes.Dequeue();

                if (!IsValidChange(wkInfo, node))
                    throw new Codice.CM.Common.CmException(
                        "ELEMENT_IS_NOT_CI", path);

                if (!node.HasChildren)
                    continue;

                foreach (Codice.Client.Commands.Tree.TreeChangedNode childNode in node.Children)
                    pendingCheckNodes.Enqueue(childNode);
            }
        }

        /// <summary>
        /// Decides whether a pending change may be overwritten. A normal node passes unless it is
        /// checked out, and a checked-out one passes only if it has children, so a checked-out leaf
        /// is rejected. Otherwise only copied nodes pass: directories always, and files only when
        /// they exist on disk, have a workspace tree node, and ChangedFileChecker reports no local
        /// change. Every other change kind returns false.
        /// </summary>
        static bool IsValidChange(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.Client.Commands.Tree.TreeChangedNode chgNode)
        {
            if (chgNode.Normal)
            {
                if (!chgNode.CheckedOut)
                    return true;

                return chgNode.HasChildren;
            }

            if (!chgNode.Copied)
                return false;

            if (chgNode.IsDirectory())
                return true;

            // Copied files are checked against the disk, so a copied file whose content was edited
            // locally afterwards blocks the revert.
            string path = chgNode.GetClientPath(wkInfo.ClientPath);

            if (!BaseServices.FileExists(path))
                return false;

            Codice.Client.Commands.WkTree.WorkspaceTreeNode wkTreeNode =
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().
                    GetWorkspaceTree(wkInfo, path, false);

            if (wkTreeNode == null)
                return false;

            return !ChangedFileChecker.IsChanged(wkTreeNode.LocalInfo, path, true);
        }

        /// <summary>
        /// Builds the cloak filter from the global configuration for this workspace root; the
        /// result depends only on filter.IsCloaked(path).
        /// </summary>
        static bool IsCloaked(Codice.CM.Common.WorkspaceInfo wkInfo, string path)
        {
            WkCloakedFilesFilter filter = WkCloakedFilesFilter.CreateForWorkspace(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance, wkInfo.ClientPath, true);

            if (filter.IsCloaked(path))
                return true;

            return false;
        }

        /// <summary>
        /// The returned mount's RepSpec picks the repository whose trees Revert loads, and it
        /// becomes the first plan's mount.
        /// </summary>
        static Codice.Client.Commands.MountPointWithPath GetMountPoint(string path)
        {
            Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler =
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler();

            return wkTreeHandler.GetMountPointFromPath(path);
        }

        /// <summary>
        /// Turns a revision into a spec of its item id and changeset, for example item 42 in
        /// changeset 130. The tree is therefore looked up by item and changeset, not by revision
        /// id.
        /// </summary>
        static Codice.CM.Common.Tree.TreeNode GetRevisionTreeNode(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.RevisionInfo revInfo)
        {
            Codice.CM.Common.RevSpec revSpec = new Codice.CM.Common.RevSpec();
            revSpec.itemId = revInfo.ItemId;
            revSpec.changesetNumber = revInfo.Changeset;

            return GetRevisionTreeNode(repInfo, revSpec);
        }

        static Codice.CM.Common.Tree.TreeNode GetRevisionTreeNode(
            Codice.CM.Common.RepositoryInfo repInfo, Codice.CM.Common.RevSpec revSpec)
        {
            // The tree is loaded recursively, so the calculator can compare every descendant
            // without further server calls.
            Codice.CM.Common.Tree.TreeNode result =
                Codice.Client.Common.RevisionTreeRetriever.GetRevisionTree(
                    repInfo.Id,
                    revSpec,
                    Codice.Client.Common.CmConnection.Get().GetItemHandler(repInfo.Server),
                    Codice.CM.Common.TreeOptions.Recursive);

            if (result == null)
                throw new Codice.CM.Common.CmException(
                    "ITEM_REVISION_CANT_BE_FOUND_ON_CSET");

            return result;
        }

        /// <summary>
        /// Locks only when this mount has files to lock, then appends its paths and revisions to
        /// the shared list. The append comes after the lock call, so paths whose lock call threw
        /// are not queued for unlocking.
        /// </summary>
        static void LockItems(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.Revert.LockCandidates mountLockCandidates,
            Codice.Client.BaseCommands.Revert.LockCandidates unLockCandidates)
        {
            if (mountLockCandidates.Paths.Count == 0)
                return;

            Codice.Client.Common.CmConnection.Get().GetOperationsHandler().
                LockNonCheckedOutItems(wkInfo, mountLockCandidates.Paths);

            unLockCandidates.Paths.AddRange(mountLockCandidates.Paths);
            unLockCandidates.Revisions.AddRange(mountLockCandidates.Revisions);
        }

        /// <summary>
        /// Collects the files among the items to copy and skips directories. Paths and Revisions
        /// are appended in step, so index i of each refers to the same item when both are passed to
        /// UnLockItems.
        /// </summary>
        static Codice.Client.BaseCommands.Revert.LockCandidates GetLockCandidates(
            Codice.Client.BaseCommands.Revert.MountRevertInfo mountCopiedInfo)
        {
            Codice.Client.BaseCommands.Revert.LockCandidates result =
                new Codice.Client.BaseCommands.Revert.LockCandidates();

            foreach (Codice.Client.BaseCommands.Revert.RevertItemInfo item in mountCopiedInfo.Copied)
            {
                if (item.Node.RevInfo.Type == Codice.CM.Common.EnumRevisionType.enDirectory)
                    continue;

                result.Paths.Add(item.Node.Name);
                result.Revisions.Add(item.Node.RevInfo);
            }

            return result;
        }

        /// <summary>
        /// Removes the listed paths with the DeleteOnDisk and CheckOutParent modifiers; an empty
        /// list does nothing.
        /// </summary>
        static void DeleteItems(
            Codice.CM.Common.WorkspaceInfo wkInfo, List<string> deletedItemPaths)
        {
            if (deletedItemPaths.Count == 0)
                return;

            RmControlledCmdImpl.DeleteFromWorkspace(
                wkInfo,
                deletedItemPaths,
                Codice.Client.Commands.DeleteModifiers.DeleteOnDisk |
                Codice.Client.Commands.DeleteModifiers.CheckOutParent);
        }

        /// <summary>
        /// Writes each copied item to disk, registers all of them, files and directories, with one
        /// OpCopy call, and then applies the xlink changes. File content goes through the
        /// downloader, which receives IsOnDisk. DownloadPending is called once after the loop, so
        /// every queued download is handled before OpCopy records the copies.
        /// </summary>
        static void CopyMountItems(
            Codice.Client.BaseCommands.Revert.MountRevertInfo mountRevertInfo,
            Codice.Client.BaseCommands.Merge.IMergeDownloader downloader)
        {
            Codice.CM.Interfaces.IItemHandler itemHandler =
                Codice.Client.Common.CmConnection.Get().GetItemHandler(
                    mountRevertInfo.Mount.RepSpec.Server);

            List<Codice.Client.Commands.WkTree.WorkspaceTreeNode> treeNodes =
                new List<Codice.Client.Commands.WkTree.WorkspaceTreeNode>();

            foreach (Codice.Client.BaseCommands.Revert.RevertItemInfo item in mountRevertInfo.Copied)
            {
                treeNodes.Add(item.Node);

                if (item.Node.RevInfo.Type != Codice.CM.Common.EnumRevisionType.enDirectory)
                {
                    downloader.Download(itemHandler, item.Node, item.IsOnDisk);
                    continue;
                }

                // A directory already on disk is kept and only gets the target protection; a
                // missing one is created first. Node.Name is used here as the item's client path.
                if (!item.IsOnDisk)
                    System.IO.Directory.CreateDirectory(item.Node.Name);

                BaseServices.SetItemFSProtection(
                    item.Node.Name, true, item.Node.ItemFsProtection, true);
            }

            downloader.DownloadPending();

            Codice.Client.Commands.IOperationsHandler operationHandler =
                Codice.Client.Common.CmConnection.Get().GetOperationsHandler();

            operationHandler.OpCopy(treeNodes);

            // Xlinks that already existed are edited in place. New ones are created with
            // the target's file-system protection.
            foreach (Codice.Client.BaseCommands.Revert.RevertXlinkInfo xlinkInfo in
                     mountRevertInfo.EditWritableXlinks)
            {
                operationHandler.EditXlink(xlinkInfo.Path, xlinkInfo.Xlink);
            }

            foreach (Codice.Client.BaseCommands.Revert.RevertXlinkInfo xlinkInfo in
                     mountRevertInfo.EditReadonlyXlinks)
            {
                operationHandler.EditXlink(xlinkInfo.Path, xlinkInfo.Xlink);
            }

            foreach (Codice.Client.BaseCommands.Revert.RevertXlinkInfo xlinkInfo in
                     mountRevertInfo.NewWritableXlinks)
            {
                operationHandler.CreateXlink(
                    xlinkInfo.Path, xlinkInfo.Xlink, xlinkInfo.FsProtection);
            }

            foreach (Codice.Client.BaseCommands.Revert.RevertXlinkInfo xlinkInfo in
                     mountRevertInfo.NewReadonlyXlinks)
            {
                operationHandler.CreateXlink(
                    xlinkInfo.Path, xlinkInfo.Xlink, xlinkInfo.FsProtection);
            }
        }

        /// <summary>
        /// Checks out the locked files with SkipLock, since LockItems already locked them, and also
        /// skips the cloak check and trigger execution. If the result still reports a failed
        /// trigger, its AfterTriggerException is thrown, and Revert then unlocks the items and
        /// rolls back the transaction.
        /// </summary>
        static void CheckoutLockCandidates(
            List<string> pathsToCheckout, Codice.Client.Commands.ICmdNotifier notifier)
        {
            if (pathsToCheckout.Count == 0)
                return;

            CheckoutCmdImpl checkout = new CheckoutCmdImpl(notifier);

            Codice.Client.Commands.CheckoutModifiers options =
                Codice.Client.Commands.CheckoutModifiers.ProcessSymlinks |
                Codice.Client.Commands.CheckoutModifiers.SkipLock |
                Codice.Client.Commands.CheckoutModifiers.SkipCloakedCheck |
                Codice.Client.Commands.CheckoutModifiers.SkipTriggersExecution;

            Codice.Client.Commands.WkCheckoutResult checkoutResult = checkout.CheckOut(
                pathsToCheckout.ToArray(), null, options);

            if (checkoutResult.HasTriggerFailed)
                throw checkoutResult.AfterTriggerException;
        }

        /// <summary>
        /// Releases the locks recorded across mounts, passing paths and revisions together; an
        /// empty list means no lock was taken.
        /// </summary>
        static void UnLockItems(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.Revert.LockCandidates unLockCandidates)
        {
            if (unLockCandidates.Paths.Count == 0)
                return;

            Codice.Client.Common.CmConnection.Get().GetOperationsHandler().
                UnLockItems(wkInfo, unLockCandidates.Paths, unLockCandidates.Revisions);
        }
    }
}

namespace Codice.Client.BaseCommands.Revert
{
    /// <summary>
    /// Turns the loaded and target trees into a list of MountRevertInfo plans by walking both trees
    /// in step, one directory at a time.
    /// </summary>
    public static class RevertInfoCalculator
    {
        /// <summary>
        /// Returns at least one entry, the plan for mount, at index 0. A file target gives a single
        /// Copied item whose IsOnDisk comes from the file system. A directory target is walked
        /// breadth-first through PendingDirInfo entries. Writable xlinks met on the way add entries
        /// to both the list and the queue, so content nested through xlinks is handled by the same
        /// loop.
        /// </summary>
        public static List<MountRevertInfo> GetRevertInfo(
            string wkPath,
            Codice.Client.Commands.MountPointWithPath mount,
            string path,
            Codice.CM.Common.Tree.TreeNode loadedTree,
            Codice.CM.Common.Tree.TreeNode targetTree,
            Codice.Client.Common.FsReader fsReader,
            IXlinkResolver xlinkResolver)
        {
            List<MountRevertInfo> mountReverts = new List<MountRevertInfo>();

            MountRevertInfo mountRevertInfo = new MountRevertInfo(mount);

            mountReverts.Add(mountRevertInfo);

            // For a file target the loaded tree is not consulted; Revert has already rejected
            // equal revision ids.
            if (targetTree.RevInfo.Type != Codice.CM.Common.EnumRevisionType.enDirectory)
            {
                Codice.Client.Common.FsNode fsNode = fsReader.GetFsNodeFromPath(path);

                mountRevertInfo.Copied.Add(
                    BuildRevertItemInfo(
                        mount.RepSpec, path, targetTree, !fsNode.IsMissing));

                return mountReverts;
            }

            // With two empty directories the list holds only the empty plan for mount, so
            // RevertMount finds nothing to do.
            if (!targetTree.HasChildren && !loadedTree.HasChildren)
                return mountReverts;

            Queue<PendingDirInfo> pendings = new Queue<PendingDirInfo>();
            pendings.Enqueue(new PendingDirInfo(path, loadedTree, targetTree, mountRevertInfo));

            while (pendings.Count > 0)
            {
                PendingDirInfo dirInfo = pendings.Dequeue();
                ProcessDirChildren(wkPath, dirInfo, pendings, mountReverts, fsReader, xlinkResolver);
            }

            return mountReverts;
        }

        /// <summary>
        /// Wraps a target revision in a workspace node for path. The revision is cloned before
        /// BranchId is set to -1, so the target tree node keeps its own value.
        /// </summary>
        static RevertItemInfo BuildRevertItemInfo(
            Codice.CM.Common.RepositorySpec repSpec,
            string path,
            Codice.CM.Common.Tree.TreeNode targetTree,
            bool bIsOnDisk)
        {
            Codice.CM.Common.RevisionInfo targetRevInfo =
                Codice.CM.Common.RevisionInfoCloner.CloneRevision(targetTree.RevInfo);
            targetRevInfo.BranchId = -1;

            Codice.Client.Commands.WkTree.WorkspaceTreeNode node =
                Codice.Client.Common.WkTree.WorkspaceNodeBuilder.CreateStandardNode(
                    repSpec, targetRevInfo, null, path, targetTree.ItemFSProtection);

            return new RevertItemInfo(node, bIsOnDisk);
        }

        /// <summary>
        /// Compares one directory's loaded and target children by name. Each matched loaded child
        /// is removed from the index, so whatever is left after the loop exists only in the loaded
        /// tree and is deleted. Example: loaded {a, b} and target {b, c} give a deleted, c new, and
        /// b compared by revision. An empty target deletes every loaded child, and with no loaded
        /// node either there is nothing to do.
        /// </summary>
        static void ProcessDirChildren(
            string wkPath,
            PendingDirInfo dirInfo,
            Queue<PendingDirInfo> pendings,
            List<MountRevertInfo> reverts,
            Codice.Client.Common.FsReader fsReader,
            IXlinkResolver xlinkResolver)
        {
            if (!dirInfo.TargetNode.HasChildren)
            {
                if (dirInfo.LoadedNode == null)
                    return;

                AddDeletedChildren(
                    dirInfo.Path,
                    dirInfo.LoadedNode.Children,
                    dirInfo.RevertInfo.DeletedItemPaths);

                return;
            }

            Dictionary<string, Codice.CM.Common.Tree.TreeNode> indexedLoadedNodes =
                GetIndexedLoadedNodesByName(dirInfo.LoadedNode);

            // The file-system children of this directory, keyed by name, decide IsOnDisk for new
            // copies.
            Dictionary<string, Codice.Client.Common.FsNode> indexedFsChildren =
                fsReader.GetNodesHashed(dirInfo.Path);

            foreach (Codice.CM.Common.Tree.TreeNode targetChild in dirInfo.TargetNode.Children)
            {
                Codice.CM.Common.Tree.TreeNode loadedChild;

                if (indexedLoadedNodes.TryGetValue(targetChild.Name, out loadedChild))
                    indexedLoadedNodes.Remove(targetChild.Name);

                string childPath = System.IO.Path.Combine(dirInfo.Path, targetChild.Name);

                // Protection differences are recorded apart from content changes, so a child whose
                // revision is unchanged can still get a protection entry.
                if (AreFsProtectionChanged(targetChild, loadedChild))
                {
                    dirInfo.RevertInfo.FsProtectionsPaths.Add(childPath);
                    dirInfo.RevertInfo.FsProtections.Add(targetChild.ItemFSProtection);
                }

                if (Codice.CM.Common.Tree.XlinkTreeNode.IsXlinkNode(targetChild))
                {
                    ProcessXlinkChild(
                        wkPath,
                        childPath,
                        targetChild,
                        loadedChild,
                        dirInfo.RevertInfo,
                        pendings,
                        reverts,
                        indexedFsChildren,
                        xlinkResolver);
                    continue;
                }

                ProcessStandardChild(
                    childPath,
                    targetChild,
                    loadedChild,
                    dirInfo.RevertInfo,
                    pendings,
                    indexedFsChildren);
            }

            AddDeletedChildren(
                dirInfo.Path, indexedLoadedNodes.Values, dirInfo.RevertInfo.DeletedItemPaths);
        }

        /// <summary>
        /// For a new child a protection of -1 counts as no change. For example, target 0 with no
        /// loaded child returns true, and target -1 returns false. With both children present, any
        /// difference counts.
        /// </summary>
        static bool AreFsProtectionChanged(
            Codice.CM.Common.Tree.TreeNode targetChild, Codice.CM.Common.Tree.TreeNode loadedChild)
        {
            if (loadedChild == null)
                return targetChild.ItemFSProtection != -1;

            return loadedChild.ItemFSProtection != targetChild.ItemFSProtection;
        }

        /// <summary>
        /// Plans an xlink at childPath. A loaded non-xlink at that path is scheduled for deletion,
        /// and the xlink is then treated as new. If the xlink target is unchanged, nothing is
        /// recorded. A read-only xlink gets only a new or edit entry, and its contents are not
        /// walked. A writable one also gets its own MountRevertInfo and a queued PendingDirInfo
        /// comparing the loaded and target xlink trees, so its contents are reverted as a separate
        /// mount.
        /// </summary>
        static void ProcessXlinkChild(
            string wkPath,
            string childPath,
            Codice.CM.Common.Tree.TreeNode targetChild,
            Codice.CM.Common.Tree.TreeNode loadedChild,
            MountRevertInfo mountRevertInfo,
            Queue<PendingDirInfo> pendings,
            List<MountRevertInfo> reverts,
            Dictionary<string, Codice.Client.Common.FsNode> indexedFsChildren,
            IXlinkResolver xlinkResolver)
        {
            if (loadedChild != null &&
                !Codice.CM.Common.Tree.XlinkTreeNode.IsXlinkNode(loadedChild))
            {
                mountRevertInfo.DeletedItemPaths.Add(childPath);
                loadedChild = null;
            }

            Codice.CM.Common.Tree.Xlink targetXlink =
                Codice.CM.Common.Tree.XlinkTreeNode.GetXlink(targetChild);

            Codice.CM.Common.Tree.Xlink loadedXlink =
                loadedChild == null ? null : Codice.CM.Common.Tree.XlinkTreeNode.GetXlink(loadedChild);

            if (!Codice.CM.Common.Tree.XlinkChangedChecker.IsTargetChanged(loadedXlink, targetXlink))
                return;

            Codice.Client.Commands.Xlinks.ClientXlink clientXlink =
                xlinkResolver.GetClientXlink(targetXlink, mountRevertInfo.Mount.RepSpec);

            RevertXlinkInfo xlinkInfo = new RevertXlinkInfo(
                childPath, clientXlink, targetChild.ItemFSProtection);

            if (!clientXlink.Writable)
            {
                if (loadedChild == null)
                {
                    mountRevertInfo.NewReadonlyXlinks.Add(xlinkInfo);
                    return;
                }

                mountRevertInfo.EditReadonlyXlinks.Add(xlinkInfo);
                return;
            }

            Codice.CM.Common.RepositoryInfo xlinkRepInfo =
                xlinkResolver.GetRepositoryInfo(clientXlink);

            Codice.CM.Common.Tree.TreeNode loadedXlinkTree = null;

            if (loadedChild != null)
            {
                Codice.Client.Commands.Xlinks.ClientXlink loadedClientXlink =
                    xlinkResolver.GetClientXlink(loadedXlink, mountRevertInfo.Mount.RepSpec);

                loadedXlinkTree = clientXlink.Writable ?
                    xlinkResolver.GetXlinkTree(xlinkRepInfo, loadedClientXlink) : null;
            }

            // The target tree is always fetched, while the loaded one stays null for a new xlink.
            // In that case the nested walk treats every item under it as new.
            Codice.CM.Common.Tree.TreeNode targetXlinkTree = xlinkResolver.GetXlinkTree(xlinkRepInfo, clientXlink);

            // The nested mount id combines the xlink GUID with the parent mount id, and its path
            // is childPath converted from client form relative to wkPath.
            Codice.Client.Commands.MountPointWithPath parentMount =
                new Codice.Client.Commands.MountPointWithPath(
                    Codice.Client.Commands.Mount.MountPointId.BuildForXlink(targetXlink.GUID, mountRevertInfo.Mount.Id),
                    clientXlink.RepSpec,
                    Codice.Client.Common.WorkspacePath.ClientToCM(childPath, wkPath));

            // The nested plan is appended before its contents are walked, so it follows its parent
            // mount in the list, the order in which Revert applies them.
            MountRevertInfo childRevertInfo = new MountRevertInfo(parentMount);
            reverts.Add(childRevertInfo);

            pendings.Enqueue(new PendingDirInfo(
                childPath, loadedXlinkTree, targetXlinkTree, childRevertInfo));

            if (loadedChild != null)
            {
                mountRevertInfo.EditWritableXlinks.Add(xlinkInfo);
                return;
            }

            mountRevertInfo.NewWritableXlinks.Add(xlinkInfo);
        }

        /// <summary>
        /// Plans a non-xlink child. A loaded xlink at the same path is scheduled for deletion, and
        /// the child is treated as new. The same revision id on both sides means no copy and no
        /// descent. New items and changed files are copied. A directory present on both sides with
        /// another revision is not copied itself but is walked. Example: loaded directory revision
        /// 10 with target 12 is only queued, while loaded file revision 5 with target 7 is copied
        /// and the method returns.
        /// </summary>
        static void ProcessStandardChild(
            string childPath,
            Codice.CM.Common.Tree.TreeNode targetChild,
            Codice.CM.Common.Tree.TreeNode loadedChild,
            MountRevertInfo mountRevertInfo,
            Queue<PendingDirInfo> pendings,
            Dictionary<string, Codice.Client.Common.FsNode> indexedFsChildren)
        {
            if (loadedChild != null &&
                Codice.CM.Common.Tree.XlinkTreeNode.IsXlinkNode(loadedChild))
            {
                mountRevertInfo.DeletedItemPaths.Add(childPath);
                loadedChild = null;
            }

            if (loadedChild != null && loadedChild.RevInfo.Id == targetChild.RevInfo.Id)
                return;

            if (loadedChild == null ||
                targetChild.RevInfo.Type != Codice.CM.Common.EnumRevisionType.enDirectory)
            {
                mountRevertInfo.Copied.Add(
                    BuildRevertItemInfo(
                        mountRevertInfo.Mount.RepSpec,
                        childPath,
                        targetChild,
                        IsChildOnDisk(targetChild.Name, indexedFsChildren)));
            }

            if (targetChild.RevInfo.Type != Codice.CM.Common.EnumRevisionType.enDirectory)
                return;

            // A directory is queued only if one side has children; a new empty directory is
            // already in Copied and needs no walk.
            if (!targetChild.HasChildren &&
                (loadedChild == null || !loadedChild.HasChildren))
                return;

            pendings.Enqueue(new PendingDirInfo(
                childPath, loadedChild, targetChild, mountRevertInfo));
        }

        /// <summary>
        /// A missing dictionary, an absent name, and an entry flagged IsMissing all count as not on
        /// disk.
        /// </summary>
        static bool IsChildOnDisk(
            string name, Dictionary<string, Codice.Client.Common.FsNode> indexedFsChildren)
        {
            if (indexedFsChildren == null)
                return false;

            Codice.Client.Common.FsNode node;

            if (!indexedFsChildren.TryGetValue(name, out node))
                return false;

            return !node.IsMissing;
        }

        /// <summary>
        /// Builds each path by joining dirPath with the child's name. The untyped IEnumerable
        /// accepts both a loaded node's Children and the leftover dictionary Values.
        /// </summary>
        static void AddDeletedChildren(
            string dirPath,
            IEnumerable loadedChildrenToDelete,
            List<string> deletedItemPaths)
        {
            foreach (Codice.CM.Common.Tree.TreeNode child in loadedChildrenToDelete)
                deletedItemPaths.Add(System.IO.Path.Combine(dirPath, child.Name));
        }

        /// <summary>
        /// Indexes loaded children by name with PathHelper's path comparer, so target names match
        /// by the same rule as path comparison. A null or childless node yields an empty
        /// dictionary, so every target child is then treated as new. A duplicate name would make
        /// Add throw.
        /// </summary>
        static Dictionary<string, Codice.CM.Common.Tree.TreeNode> GetIndexedLoadedNodesByName(
            Codice.CM.Common.Tree.TreeNode loadedNode)
        {
            Dictionary<string, Codice.CM.Common.Tree.TreeNode> result =
                new Dictionary<string, Codice.CM.Common.Tree.TreeNode>(
                    Codice.Client.Common.PathHelper.GetPathComparer());

            if (loadedNode == null || !loadedNode.HasChildren)
                return result;

            foreach (Codice.CM.Common.Tree.TreeNode child in loadedNode.Children)
                result.Add(child.Name, child);

            return result;
        }

        /// <summary>
        /// Xlink lookups the calculator needs, kept behind an interface; Revert passes
        /// RevertInfoXlinkResolver.
        /// </summary>
        public interface IXlinkResolver
        {
            Codice.Client.Commands.Xlinks.ClientXlink GetClientXlink(
                Codice.CM.Common.Tree.Xlink xlink,
                Codice.CM.Common.RepositorySpec parentRepSpec);

            Codice.CM.Common.RepositoryInfo GetRepositoryInfo(
                Codice.Client.Commands.Xlinks.ClientXlink clientXlink);

            Codice.CM.Common.Tree.TreeNode GetXlinkTree(
                Codice.CM.Common.RepositoryInfo repInfo,
                Codice.Client.Commands.Xlinks.ClientXlink clientXlink);
        }
    }

    /// <summary>
    /// Resolves xlinks through the client xlink resolver and the repository spec resolver, and
    /// reads trees through the item handler of the xlinked repository's server.
    /// </summary>
    class RevertInfoXlinkResolver : RevertInfoCalculator.IXlinkResolver
    {
        Codice.Client.Commands.Xlinks.ClientXlink RevertInfoCalculator.IXlinkResolver.GetClientXlink(
            Codice.CM.Common.Tree.Xlink xlink,
            Codice.CM.Common.RepositorySpec parentRepSpec)
        {
            return Codice.Client.Common.Xlinks.XlinkResolver.Get().ConvertXlinkToClientXlink(
                xlink, parentRepSpec);
        }

        Codice.CM.Common.RepositoryInfo RevertInfoCalculator.IXlinkResolver.GetRepositoryInfo(
            Codice.Client.Commands.Xlinks.ClientXlink clientXlink)
        {
            return Codice.Client.Common.RepositorySpecResolverProvider.Get().GetRepInfo(
                clientXlink.RepSpec);
        }

        /// <summary>
        /// Loads the xlinked tree recursively from the xlink's changeset and root. A missing tree
        /// or missing data becomes XLINK_ROOT_NOT_FOUND with the root, changeset, repository name
        /// and server.
        /// </summary>
        Codice.CM.Common.Tree.TreeNode RevertInfoCalculator.IXlinkResolver.GetXlinkTree(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.Client.Commands.Xlinks.ClientXlink clientXlink)
        {
            Codice.CM.Interfaces.IItemHandler itemHandler =
                Codice.Client.Common.CmConnection.Get().GetItemHandler(repInfo.Server);

            Codice.CM.Common.Serialization.SerializedTreeNode serializedTree =
                itemHandler.GetChangesetTree(
                    repInfo.Id,
                    clientXlink.ChangesetId,
                    clientXlink.Root,
                    Codice.CM.Common.TreeOptions.Recursive);

            if (serializedTree == null || serializedTree.Data == null)
            {
                throw new Codice.Client.Common.CmClientException(
                    "XLINK_ROOT_NOT_FOUND",
                    clientXlink.Root,
                    clientXlink.ChangesetId,
                    clientXlink.RepSpec.Name,
                    clientXlink.RepSpec.Server);
            }

            return serializedTree.Data;
        }
    }

    /// <summary>
    /// Plan for one mount, filled by the calculator and read by RevertMount. DeleteItems reads
    /// DeletedItemPaths, Copied drives locking, copying and checkout, and CopyMountItems reads the
    /// four xlink lists. FsProtectionsPaths and FsProtections are parallel, with index i of each
    /// describing the same path.
    /// </summary>
    public class MountRevertInfo
    {
        internal MountRevertInfo(Codice.Client.Commands.MountPointWithPath mount)
        {
            Mount = mount;
        }

        public readonly Codice.Client.Commands.MountPointWithPath Mount;
        public readonly List<RevertItemInfo> Copied = new List<RevertItemInfo>();
        public readonly List<RevertXlinkInfo> EditWritableXlinks = new List<RevertXlinkInfo>();
        public readonly List<RevertXlinkInfo> NewWritableXlinks = new List<RevertXlinkInfo>();
        public readonly List<RevertXlinkInfo> EditReadonlyXlinks = new List<RevertXlinkInfo>();
        public readonly List<RevertXlinkInfo> NewReadonlyXlinks = new List<RevertXlinkInfo>();
        public readonly List<string> DeletedItemPaths = new List<string>();
        public readonly List<string> FsProtectionsPaths = new List<string>();
        public readonly List<int> FsProtections = new List<int>();
    }

    /// <summary>
    /// IsOnDisk tells the downloader and CopyMountItems whether something already exists at the
    /// node's path.
    /// </summary>
    public class RevertItemInfo
    {
        public readonly Codice.Client.Commands.WkTree.WorkspaceTreeNode Node;
        public bool IsOnDisk;

        internal RevertItemInfo(
            Codice.Client.Commands.WkTree.WorkspaceTreeNode node, bool bIsOnDisk)
        {
            Node = node;
            IsOnDisk = bIsOnDisk;
        }
    }

    /// <summary>
    /// FsProtection is passed only when the xlink is created; edits use only Path and Xlink.
    /// </summary>
    public class RevertXlinkInfo
    {
        public readonly string Path;
        public readonly Codice.Client.Commands.Xlinks.ClientXlink Xlink;
        public readonly int FsProtection;

        internal RevertXlinkInfo(
            string path,
            Codice.Client.Commands.Xlinks.ClientXlink xlink,
            int fsProtection)
        {
            Path = path;
            Xlink = xlink;
            FsProtection = fsProtection;
        }
    }

    /// <summary>
    /// One directory pair waiting to be compared. LoadedNode is null when the directory or writable
    /// xlink is new, and RevertInfo is the plan of the mount the directory belongs to.
    /// </summary>
    class PendingDirInfo
    {
        internal readonly string Path;
        internal readonly Codice.CM.Common.Tree.TreeNode LoadedNode;
        internal readonly Codice.CM.Common.Tree.TreeNode TargetNode;
        internal readonly MountRevertInfo RevertInfo;

        internal PendingDirInfo(
            string path,
            Codice.CM.Common.Tree.TreeNode loadedNode,
            Codice.CM.Common.Tree.TreeNode targetNode,
            MountRevertInfo copiedInfo)
        {
            Path = path;
            LoadedNode = loadedNode;
            TargetNode = targetNode;
            RevertInfo = copiedInfo;
        }
    }

    /// <summary>
    /// Parallel lists, appended together by GetLockCandidates and LockItems, so that index i of
    /// each refers to the same file.
    /// </summary>
    class LockCandidates
    {
        internal readonly List<string> Paths = new List<string>();
        internal readonly List<Codice.CM.Common.RevisionInfo> Revisions =
            new List<Codice.CM.Common.RevisionInfo>();
    }
}
