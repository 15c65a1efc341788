/*
 * Restores into the workspace the items a merge needs but that are absent locally, as recorded per
 * mount by the missing finder, and then downloads their file contents. LoadMissingItems walks the
 * merge result's moves, adds, deletes, protection changes and file and directory conflicts, and
 * loads each item's parent chain before the item itself. Writable xlink conflicts recurse with the
 * MountMissingInfo of the xlink's mount. Each item is compared with the workspace tree: stale
 * nodes are removed, locally changed files are marked private, and out-of-date items are recreated
 * as directories or xlink nodes, or queued for download. mDownloader and mChangedTree are set by
 * LoadMissingItems and read by the helpers.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Merge.Restorer.Download;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    internal class MissingLoader
    {
        internal MissingLoader(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler,
            IMissingFinder missingFinder,
            ICloakedFilter cloakedFilter)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
            mMissingFinder = missingFinder;
            mCloakedFilter = cloakedFilter;
        }

        internal void LoadMissingItems(
            MountPointWithPath mount,
            MergeResult merges)
        {
            // An empty merge returns before any tree work, so in that case the tree is neither
            // invalidated nor saved.
            if (IsEmptyMerge(merges))
                return;

            try
            {
                // Both fields are rebuilt on every call; UpdateFile queues into mDownloader and
                // HasPendingChangesInside reads mChangedTree.
                mDownloader = new MissingDownloader(mWkInfo, mTreeHandler);
                mChangedTree = mTreeHandler.GetChangesTree(mWkInfo);

                MountMissingInfo missingInfo = mMissingFinder.
                    GetMountMissingInfo(mount.Id);

                LoadMergeMissingItems(merges, missingInfo);

                // Files are only queued during the walk, so their downloads run here, after every
                // directory they go into has been created.
                mDownloader.DownloadAll();
            }
            finally
            {
                // The finally block runs even when the walk throws
                // MERGE_WITH_CHG_INSIDE_MISSING_NOT_ALLOWED, so nodes updated before the failure
                // are still saved.
                mTreeHandler.InvalidateItemFinder(mWkInfo);

                mTreeHandler.SaveTree(mWkInfo);
            }
        }

        /// <summary>
        /// ExplodeWritables calls back into this method with each xlink's own result and mount
        /// info, so nested xlinks are handled at every depth.
        /// </summary>
        void LoadMergeMissingItems(MergeResult result, MountMissingInfo missingInfo)
        {
            LoadRepositoryMergeItems(result, missingInfo);

            ExplodeWritables(result, missingInfo);
        }

        void ExplodeWritables(MergeResult result, MountMissingInfo missingInfo)
        {
            foreach (ClientWritableXlinkConflict conflict in
                     result.ResultConflicts.WritableXlinkConflicts)
            {
                // Unresolved conflicts are skipped, and so is a copy merge whose source xlink was
                // added; in both cases the xlink item is not loaded and the loop does not recurse.
                if (!conflict.IsResolved())
                    continue;

                if (conflict.IsCopyMerge &&
                    conflict.Src.Status == Difference.DiffNodeStatus.Added)
                    continue;

                LoadMissingItem(conflict.Src.ItemId, missingInfo);

                // The subset result is preferred when present; otherwise the full xlink merge
                // result is used.
                MergeResult xlinkResult = conflict.XlinkMergeSubSetResult == null ?
                    conflict.XlinkMergeResult : conflict.XlinkMergeSubSetResult;

                if (IsEmptyMerge(xlinkResult))
                    continue;

                // The xlink mount id combines the xlink GUID with the parent mount id, so the same
                // xlink reached under different mounts gets different missing info.
                MountPointId xlinkMountId = MountPointId.BuildForXlink(
                    conflict.Src.Xlink.GUID, missingInfo.Mount.Id);

                MountMissingInfo xlinkMissingInfo = mMissingFinder.
                    GetMountMissingInfo(xlinkMountId);

                LoadMergeMissingItems(xlinkResult, xlinkMissingInfo);
            }
        }

        void LoadRepositoryMergeItems(MergeResult result, MountMissingInfo missingInfo)
        {
            // Skipped when this mount has nothing missing and no cloak rules apply to its path;
            // ExplodeWritables still runs afterwards for its xlinks.
            if (!NeedLoadRepositoryMergeItems(missingInfo))
                return;

            // Moves load both parents, adds load the parent, protection changes and deletes load
            // the item itself, source-modified files load parent and item, and file conflicts load
            // the destination item.
            foreach (DiffMoved diff in result.ResultConflicts.MovesToApply)
            {
                LoadMovedMissingItem(diff, missingInfo);
            }

            foreach (DiffMoved diff in result.ResultConflicts.MoveDependencies)
            {
                LoadMovedMissingItem(diff, missingInfo);
            }

            foreach (DiffChanged diff in result.ResultConflicts.AddsToApply)
            {
                LoadAddedMissingItem(diff, missingInfo);
            }

            foreach (DiffChanged diff in result.ResultConflicts.AddDependencies)
            {
                LoadAddedMissingItem(diff, missingInfo);
            }

            foreach (DiffChanged diff in result.ResultConflicts.FSProtectionsToApply)
            {
                LoadChangedMissingItem(diff, missingInfo);
            }

            foreach (DiffChanged diff in result.ResultConflicts.DeletesToApply)
            {
                LoadChangedMissingItem(diff, missingInfo);
            }

            foreach (FileConflict conflict in result.ResultConflicts.FilesModifiedOnSource)
            {
                LoadCopiedMissingItem(conflict.Src, missingInfo);
            }

            foreach (FileConflict conflict in result.ResultConflicts.FileConflicts)
            {
                LoadChangedMissingItem(conflict.Dst, missingInfo);
            }

            foreach (DirectoryConflict conflict in
                     result.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts())
            {
                LoadDirectoryContlict(conflict, missingInfo);
            }

            foreach (DirectoryConflict conflict in
                     result.ResultConflicts.ReadonlyXlinkConflicts)
            {
                LoadDirectoryContlict(conflict, missingInfo);
            }
        }

        bool NeedLoadRepositoryMergeItems(MountMissingInfo missingInfo)
        {
            // Even with no missing items the mount is walked if cloak rules cover its path,
            // because adds and moves may need to clear a cloaked path.
            if (!missingInfo.IsEmpty)
                return true;

            return mCloakedFilter.AreRulesDefinedForPath(
                    WorkspacePath.GetWorkspacePathFromCmPath(
                        mWkInfo.ClientPath, missingInfo.Mount.MountPath, Path.DirectorySeparatorChar));
        }

        void LoadCopiedMissingItem(Difference copied, MountMissingInfo missingInfo)
        {
            // The parent is loaded explicitly first, although LoadMissingItem also walks the
            // parent chain of any item found in the missing map.
            LoadMissingItem(copied.ParentItemId, missingInfo);

            LoadMissingItem(copied.ItemId, missingInfo);
        }

        void LoadDirectoryContlict(DirectoryConflict conflict, MountMissingInfo missingInfo)
        {
            LoadDifference(conflict.SrcDiff, missingInfo);
            LoadDifference(conflict.DstDiff, missingInfo);
        }

        /// <summary>
        /// Dispatches a directory conflict side by status; any status other than the four handled
        /// ones throws NotSupportedException.
        /// </summary>
        void LoadDifference(Difference diff, MountMissingInfo missingInfo)
        {
            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    LoadAddedMissingItem(diff, missingInfo);
                    break;
                case Difference.DiffNodeStatus.Deleted:
                case Difference.DiffNodeStatus.Changed:
                    LoadChangedMissingItem(diff, missingInfo);
                    break;
                case Difference.DiffNodeStatus.Moved:
                    // A Moved status is expected to carry a DiffMoved instance; any other type
                    // makes the cast throw InvalidCastException.
                    LoadMovedMissingItem((DiffMoved)diff, missingInfo);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }

        void LoadChangedMissingItem(Difference diff, MountMissingInfo missingInfo)
        {
            LoadMissingItem(diff.ItemId, missingInfo);
        }

        /// <summary>
        /// An added item has no local copy yet, so only its parent is loaded, and any cloaked item
        /// sitting on the target path is cleared.
        /// </summary>
        void LoadAddedMissingItem(Difference add, MountMissingInfo missingInfo)
        {
            LoadMissingItem(add.ParentItemId, missingInfo);

            ReleaseNewItemPath(
                missingInfo.Mount, add.Path, add.ParentItemId, add.ItemId);
        }

        /// <summary>
        /// Both parents are loaded and the destination path is cleared before the moved item itself
        /// is loaded.
        /// </summary>
        void LoadMovedMissingItem(DiffMoved mv, MountMissingInfo missingInfo)
        {
            LoadMissingItem(mv.SrcParentItemId, missingInfo);

            LoadMissingItem(mv.DstParentItemId, missingInfo);

            ReleaseNewItemPath(
                missingInfo.Mount, mv.DstPath, mv.DstParentItemId, mv.ItemId);

            if (!NeedRecursiveLoad(mv, missingInfo))
            {
                LoadMissingItem(mv.ItemId, missingInfo);
                return;
            }

            LoadMissingItemRecursively(mv.ItemId, missingInfo);
        }

        /// <summary>
        /// Clears a cloaked workspace item occupying the path where a new or moved item will go, so
        /// that the merge can place the item there.
        /// </summary>
        void ReleaseNewItemPath(
            MountPointWithPath mount, string cmPath, long parentItemId, object itemId)
        {
            string cmParentPath = MergePathOperations.GetParent(cmPath);

            // If the parent path from the diff no longer belongs to parentItemId in this mount,
            // the path is rebuilt from the parent's current location: for example, "/a/b/f.txt"
            // with the parent now at "/x" becomes "/x/f.txt". If the parent cannot be found,
            // nothing is cleared.
            if (!mTreeHandler.IsValidCmPathForItem(
                mWkInfo, mount.Id, cmParentPath, parentItemId))
            {
                cmParentPath = mTreeHandler.GetItemCmPath(
                    mWkInfo, mount, parentItemId);

                if (cmParentPath == null)
                    return;

                cmPath = MergePathOperations.CombineCmPath(
                    cmParentPath, MergePathOperations.GetName(cmPath));
            }

            string wkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);

            // Only cloaked paths are cleared; a non-cloaked target path is left untouched.
            if (!mCloakedFilter.IsCloaked(wkPath))
                return;

            WorkspaceTreeNode wkNode =
                mTreeHandler.GetWorkspaceTree(mWkInfo, wkPath, true);

            if (wkNode == null)
                return;

            // A file is deleted from disk and from the tree; a directory is deleted recursively
            // only if it exists on disk, but its revisions are always dropped.
            if (!IsDirectory(wkPath, wkNode))
            {
                BaseServices.DeleteFile(wkPath);
                mTreeHandler.DeleteWorkspaceRevisions(mWkInfo, new string[] { wkPath });
                return;
            }

            if (BaseServices.DirectoryExists(wkPath))
                BaseServices.DeleteControlledDirectoryRecursively(wkNode, true);

            mTreeHandler.DeleteWorkspaceRevisions(mWkInfo, new string[] { wkPath });
        }

        /// <summary>
        /// True only for a directory moved out of a missing parent into a present one, in which
        /// case its whole missing subtree has to be loaded and not just the directory.
        /// </summary>
        bool NeedRecursiveLoad(DiffMoved mv, MountMissingInfo missingInfo)
        {
            return
                mv.IsDirectory &&
                !missingInfo.IsItemMissing(mv.DstParentItemId) &&
                missingInfo.IsItemMissing(mv.SrcParentItemId);
        }

        /// <summary>
        /// Recursion stops at the first id not in the missing map, so subtrees whose root is
        /// present locally are not walked.
        /// </summary>
        void LoadMissingItemRecursively(object itemId, MountMissingInfo missingInfo)
        {
            MissingItemInfo missingItem;
            if (!missingInfo.TryGetMissingItem(itemId, out missingItem))
                return;

            LoadMissingItem(itemId, missingInfo);

            Xlink xlink = XlinkTreeNode.GetXlink(missingItem.Node);

            if (xlink != null)
            {
                if (!missingInfo.TryGetMissingItem(itemId, out missingItem))
                    return;

                MountPointId xlinkMountId = MountPointId.BuildForXlink(
                    xlink.GUID, missingInfo.Mount.Id);

                // Children of an xlink live in the xlink's mount, so lookups below this point
                // switch to that mount's missing info.
                missingInfo = mMissingFinder.GetMountMissingInfo(xlinkMountId);
            }

            if (!missingItem.Node.HasChildren)
                return;

            foreach (TreeNode child in missingItem.Node.Children)
                LoadMissingItemRecursively(child.ItemId, missingInfo);
        }

        /// <summary>
        /// Loads one missing item: nothing happens if the id is not missing or is already loaded,
        /// and otherwise the parent chain is loaded first so that directories are created top-down.
        /// </summary>
        void LoadMissingItem(object itemId, MountMissingInfo missingInfo)
        {
            MissingItemInfo missingItem;
            if (!missingInfo.TryGetMissingItem(itemId, out missingItem))
                return;

            // This check is required because AddLoadedItem uses Dictionary.Add, which throws on an
            // id that was already added.
            if (missingInfo.IsItemLoaded(itemId))
                return;

            if (missingItem.ParentItemId != null)
                LoadMissingItem(missingItem.ParentItemId, missingInfo);

            // IsUpToDate has side effects of its own: it may delete stale nodes or mark local
            // files private before returning false.
            if (!IsUpToDate(missingItem, missingInfo))
            {
                // Updating would overwrite the item's path, so any pending change under that path
                // aborts the whole restore.
                if (HasPendingChangesInside(missingItem.Path))
                    throw new CmClientException(
                        "MERGE_WITH_CHG_INSIDE_MISSING_NOT_ALLOWED");

                UpdateItem(missingItem, missingInfo);
                return;
            }

            // An item that is already current on disk is only recorded as loaded.
            missingInfo.AddLoadedItem(missingItem.Node.ItemId);

            if (!missingItem.IsXlink())
                return;

            MountPointId xlinkMountId = MountPointId.BuildForXlink(
                XlinkTreeNode.GetXlink(missingItem.Node).GUID, missingInfo.Mount.Id);

            MountMissingInfo xlinkMissingInfo =
                mMissingFinder.GetMountMissingInfo(xlinkMountId);

            // do this in case xlink mount missing info does not contain the root
            // revision because the xlink root rev is already down
            xlinkMissingInfo.AddLoadedItem(xlinkMissingInfo.RootRevision.ItemId);
        }

        /// <summary>
        /// The item is recorded as loaded before it is created; xlinks are checked before
        /// directories, and everything else is treated as a file.
        /// </summary>
        void UpdateItem(
            MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            missingInfo.AddLoadedItem(missingItem.Node.ItemId);

            if (missingItem.IsXlink())
            {
                UpdateXlink(missingItem, missingInfo);
                return;
            }

            if (missingItem.Node.IsDirectory())
            {
                UpdateDirectory(missingItem, missingInfo);
                return;
            }

            UpdateFile(missingItem, missingInfo);
        }

        /// <summary>
        /// The directory is created first; the root revision comes from the xlink mount's missing
        /// info when the finder returns one, and otherwise is resolved from the server.
        /// </summary>
        void UpdateXlink(MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            LoadDirectoryOnDisk(missingItem);

            ClientXlink clientXlink = XlinkResolver.Get().ConvertXlinkToClientXlink(
                XlinkTreeNode.GetXlink(missingItem.Node), missingInfo.RepSpec);

            MountPointId xlinkMountId = MountPointId.BuildForXlink(
                clientXlink.GUID, missingInfo.Mount.Id);

            MountMissingInfo xlinkMissingInfo =
                   mMissingFinder.GetMountMissingInfo(xlinkMountId);

            RevisionInfo rootRevision = null;
            if (xlinkMissingInfo != null)
            {
                rootRevision = xlinkMissingInfo.RootRevision;
                xlinkMissingInfo.AddLoadedItem(rootRevision.ItemId);
            }

            if (rootRevision == null)
                rootRevision = GetXlinkRootRevision(clientXlink);

            mTreeHandler.UpdateNode(
                mWkInfo,
                WorkspaceNodeBuilder.CreateXlinkNode(
                    clientXlink.RepSpec,
                    rootRevision,
                    null,
                    missingItem.Path,
                    missingItem.Node.ItemFSProtection,
                    clientXlink));
        }

        void UpdateDirectory(MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            LoadDirectoryOnDisk(missingItem);

            mTreeHandler.UpdateNode(
                mWkInfo,
                WorkspaceNodeBuilder.CreateStandardNode(
                    missingInfo.RepSpec,
                    missingItem.Node.RevInfo,
                    null,
                    missingItem.Path,
                    missingItem.Node.ItemFSProtection));
        }

        /// <summary>
        /// Only queues the download; the content arrives when DownloadAll runs in LoadMissingItems.
        /// </summary>
        void UpdateFile(MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            mDownloader.Download(missingInfo.GetItemHandler(),
                missingInfo.RepSpec,
                missingItem.Node.RevInfo,
                missingItem.Path,
                missingItem.Node.ItemFSProtection);
        }

        /// <summary>
        /// Resolves the revision of "/" at the xlink's changeset in the xlink's repository, through
        /// that repository server's item handler.
        /// </summary>
        RevisionInfo GetXlinkRootRevision(ClientXlink xlink)
        {
            RevSpec revSpec = new RevSpec();
            revSpec.changesetNumber = xlink.ChangesetId;
            revSpec.cmPath = "/";
            revSpec.repSpec = xlink.RepSpec;

            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(xlink.RepSpec.Server);

            RepId rep = RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec).Id;

            return itemHandler.ResolveRevSpec(rep, revSpec);
        }

        /// <summary>
        /// With no changes tree every path counts as clean; otherwise any non-empty result for the
        /// path's cm path counts as pending changes.
        /// </summary>
        bool HasPendingChangesInside(string path)
        {
            if (mChangedTree == null)
                return false;

            IList<TreeChangedNode> tree =
                TreeChangedNodeFinder.GetAlternativesForCmPath(
                    WorkspacePath.ClientToCM(path, mWkInfo.ClientPath), mChangedTree);

            return tree != null && tree.Count > 0;
        }

        /// <summary>
        /// Returns true only when the item sits at its expected path, matches the missing revision,
        /// exists on disk and, for files, is unchanged. Every false result leads to UpdateItem,
        /// after any stale node has been removed or any local copy has been marked private.
        /// </summary>
        bool IsUpToDate(MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            Codice.Client.Commands.WkTree.WorkspaceTreeNode foundNode =
                mTreeHandler.GetWorkspaceTree(mWkInfo, missingItem.Path, false);

            if (!IsPathUpToDate(missingItem, missingInfo))
            {
                if (foundNode != null)
                {
                    CleanOutOfDateNode(missingItem.Path);
                    return false;
                }

                BaseServices.MarkAsPrivate(missingItem.Path);
                return false;
            }

            if (foundNode == null)
            {
                // missingItem metadata is the one from the target mount.
                // if there's a root node in that path of different mount it means
                // that the branch was cloaked
                BaseServices.MarkAsPrivate(missingItem.Path);
                return false;
            }

            // When the node differs, a stale xlink is removed, a directory is simply updated, and
            // an existing file is marked private only if it has local changes.
            if (!IsSameNode(foundNode, missingItem, missingInfo))
            {
                if (XlinkTreeNode.IsXlinkNode(missingItem.Node))
                {
                    CleanOutOfDateNode(missingItem.Path);
                    return false;
                }

                if (missingItem.Node.IsDirectory())
                    return false;

                if (!IsOnDisk(missingItem))
                    return false;

                if (ChangedFileChecker.IsChanged(foundNode.LocalInfo, missingItem.Path, true))
                    BaseServices.MarkAsPrivate(missingItem.Path);

                return false;
            }

            // The node matches but nothing is on disk; the path is marked private before the
            // update recreates it.
            if (!IsOnDisk(missingItem))
            {
                BaseServices.MarkAsPrivate(missingItem.Path);
                return false;
            }

            if (missingItem.Node.IsDirectory() ||
                XlinkTreeNode.IsXlinkNode(missingItem.Node))
                return true;

            if (!ChangedFileChecker.IsChanged(foundNode.LocalInfo, missingItem.Path, true))
                return true;

            BaseServices.MarkAsPrivate(missingItem.Path);

            return false;
        }

        /// <summary>
        /// Checks that the item's expected path maps to that item in the tree; if the item is
        /// tracked somewhere else, that other node is removed. For example, an item expected at
        /// /src/a.cs but tracked at /old/a.cs gets /old/a.cs cleaned and false returned.
        /// </summary>
        bool IsPathUpToDate(MissingItemInfo missingItem, MountMissingInfo missingInfo)
        {
            string cmPath = WorkspacePath.ClientToCM(missingItem.Path, mWkInfo.ClientPath);

            if (mTreeHandler.IsValidCmPathForItem(
                mWkInfo, missingInfo.Mount.Id, cmPath, missingItem.Node.ItemId))
            {
                return true;
            }

            cmPath = mTreeHandler.GetItemCmPath(
                mWkInfo, missingInfo.Mount, missingItem.Node.ItemId);

            if (!string.IsNullOrEmpty(cmPath))
            {
                CleanOutOfDateNode(WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar));
            }

            return false;
        }

        /// <summary>
        /// Removes a tracked node from disk and from the tree, refusing with
        /// MERGE_WITH_CHG_INSIDE_MISSING_NOT_ALLOWED if pending changes exist under it.
        /// </summary>
        void CleanOutOfDateNode(string path)
        {
            if (HasPendingChangesInside(path))
                throw new CmClientException(
                    "MERGE_WITH_CHG_INSIDE_MISSING_NOT_ALLOWED");

            WorkspaceTreeNode wkNode =
                mTreeHandler.GetWorkspaceTree(mWkInfo, path, true);
            if (!IsDirectory(path, wkNode))
            {
                BaseServices.DeleteFile(path);
                mTreeHandler.DeleteWorkspaceRevisions(mWkInfo, new string[] { path });
                return;
            }

            if (BaseServices.DirectoryExists(path))
                BaseServices.DeleteControlledDirectoryRecursively(wkNode, true);

            mTreeHandler.DeleteWorkspaceRevisions(mWkInfo, new string[] { path });
        }

        /// <summary>
        /// A node with children is a directory; failing that the revision type decides, and without
        /// revision info the disk is checked.
        /// </summary>
        static bool IsDirectory(string path, WorkspaceTreeNode wkNode)
        {
            if (wkNode.HasChildren)
                return true;

            if (wkNode.RevInfo != null)
                return wkNode.RevInfo.Type == EnumRevisionType.enDirectory;

            return Directory.Exists(path);
        }

        bool IsOnDisk(MissingItemInfo missingItem)
        {
            if (missingItem.Node.IsDirectory() ||
                XlinkTreeNode.IsXlinkNode(missingItem.Node))
                return BaseServices.DirectoryExists(missingItem.Path);

            // Symlinks are checked with the dedicated symlink call instead of FileExists.
            if (missingItem.Node.RevInfo.Type == EnumRevisionType.enSymLink)
                return BaseServices.Symlink.IsSymlinkOnDisk(missingItem.Path);

            return BaseServices.FileExists(missingItem.Path);
        }

        /// <summary>
        /// Xlinks are compared by their xlink data; other nodes are compared by revision id and
        /// repository. A checked-out workspace revision is compared through its ParentId, so a
        /// checkout of revision 42 matches a missing revision with id 42.
        /// </summary>
        bool IsSameNode(
            WorkspaceTreeNode wkNode,
            MissingItemInfo missingItem,
            MountMissingInfo missingInfo)
        {
            if (XlinkTreeNode.IsXlinkNode(missingItem.Node))
            {
                if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
                    return false;

                Xlink wkXlink = XlinkWorkspaceTreeNode.GetXlink(wkNode);
                Xlink node = XlinkTreeNode.GetXlink(missingItem.Node);

                return !XlinkChangedChecker.IsChanged(wkXlink, node);
            }

            if (wkNode.RevInfo == null)
                return false;

            long wkRevId = wkNode.RevInfo.CheckedOut ?
                wkNode.RevInfo.ParentId : wkNode.RevInfo.Id;

            if (wkRevId != missingItem.Node.RevInfo.Id)
                return false;

            return wkNode.RepSpec.Equals(missingInfo.RepSpec);
        }

        /// <summary>
        /// Creates the directory only if absent, then applies the item's filesystem protection to
        /// it.
        /// </summary>
        void LoadDirectoryOnDisk(MissingItemInfo missingItem)
        {
            if (!Directory.Exists(missingItem.Path))
                Directory.CreateDirectory(missingItem.Path);

            BaseServices.SetItemFSProtection(
                missingItem.Path, true, missingItem.Node.ItemFSProtection, false);
        }

        bool IsEmptyMerge(MergeResult merges)
        {
            return merges == null ||
                merges.ResultConflicts == null ||
                merges.ResultConflicts.IsEmpty();
        }

        /// <summary>
        /// Set by the constructor and shared by every call; mDownloader and mChangedTree below
        /// change on each LoadMissingItems call.
        /// </summary>
        readonly IWorkspaceTreeHandler mTreeHandler;
        readonly WorkspaceInfo mWkInfo;
        readonly IMissingFinder mMissingFinder;
        readonly ICloakedFilter mCloakedFilter;

        MissingDownloader mDownloader;
        TreeChangedNode mChangedTree;
    }
}
