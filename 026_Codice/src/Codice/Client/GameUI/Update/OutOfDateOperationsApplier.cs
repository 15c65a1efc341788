/*
 * Applies out-of-date changes to a workspace's files on disk and to its workspace tree metadata,
 * and reports each outcome to UpdateProgress. UpdateExistingItem, DeleteItem, UpdateNewItem and
 * MoveItem each resolve repository paths with MergePathResolver, map them under the workspace
 * root, and catch any exception as a progress error so the next item can still be applied. Disk
 * state is read through one FsNodesCache per instance; deletes and moves invalidate the affected
 * entry when they finish. File content goes through DiskUpdater, and DownloadAll asks its
 * downloader for pending downloads. Tree changes go through the workspace tree handler taken from
 * the current connection.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

using Codice.Utils;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.GameUI.Update
{
    public class OutOfDateOperationsApplier
    {
        public OutOfDateOperationsApplier(
            WorkspaceInfo wkInfo,
            IUpdateDownloader downloader,
            UpdateProgress progress)
        {
            mWkInfo = wkInfo;
            // DiskUpdater gets the same progress object, so its work is reported alongside this
            // class's own progress calls.
            mDiskUpdater = new DiskUpdater(downloader, progress);
            mProgress = progress;
        }

        internal void UpdateExistingItem(RepositorySpec repSpec, Difference changed, MergePathResolver pathResolver)
        {
            try
            {
                string cmPath = pathResolver.GetDifferencePath(changed);
                // The path is stored before any disk work, so the catch below can report this
                // item's path if a later step throws.
                changed.SetPath(cmPath);
                string wkPath = GetWorkspacePath(cmPath);

                // Only the protection changed, so content is not compared or downloaded.
                if (changed.OnlyChangedItemFsProtection)
                {
                    DoUpdateFsProtection(wkPath, changed.ItemFSProtection, changed.IsDirectory);
                    mProgress.AddChangedPath(wkPath);
                    return;
                }

                if (changed is  DiffXlinkChanged)
                {
                    DiffXlinkChanged xlinkDiff = (DiffXlinkChanged)changed;
                    DoUpdateXlink((ClientXlink)xlinkDiff.Xlink, changed.RevInfo, wkPath, changed.ItemFSProtection);
                    mProgress.AddChangedPath(wkPath);
                    return;
                }

                DoUpdateFile(repSpec, changed.RevInfo, changed.Base, wkPath, changed.ItemFSProtection);
                mProgress.AddChangedPath(wkPath);
            }
            catch (Exception e)
            {
                // If path resolution itself threw, this reports whatever path the difference
                // already held; GetWorkspacePath passes null or empty through unchanged.
                mProgress.AddErrorMessage(GetWorkspacePath(changed.Path), e);
            }
        }

        /// <summary>
        /// Unlike the update methods, this stores the path only after success, so a failure reports
        /// the difference's previous path. The finally block always invalidates the cache entry and
        /// counts one applied operation; wkPath is still null if resolution threw.
        /// </summary>
        internal void DeleteItem(Difference deleted, MergePathResolver pathResolver)
        {
            string wkPath = null;

            try
            {
                string cmPath = pathResolver.GetDifferencePath(deleted);
                wkPath = GetWorkspacePath(cmPath);

                // A directory is only removed when the workspace tree lists no children under it
                // and it is empty on disk.
                if (deleted.IsDirectory)
                    UnloadDirectory(wkPath);
                else
                    UnloadFile(deleted.RevInfo, wkPath);

                mProgress.AddDeletedPath(wkPath);
                deleted.SetPath(cmPath);
            }
            catch (Exception e)
            {
                mProgress.AddErrorMessage(GetWorkspacePath(deleted.Path), e);
            }
            finally
            {
                mFsNodesCache.InvalidateFSEntry(wkPath);
                mProgress.AddAppliedOperation();
            }
        }

        /// <summary>
        /// Unlike DeleteItem and MoveItem, success adds no applied operation here. A failure adds
        /// one only when the item is a directory.
        /// </summary>
        internal void UpdateNewItem(RepositorySpec repSpec, Difference added, MergePathResolver pathResolver)
        {
            try
            {
                string cmPath = pathResolver.GetDifferencePath(added);
                added.SetPath(cmPath);
                string wkPath = GetWorkspacePath(cmPath);

                if (added is DiffXlinkChanged)
                {
                    DiffXlinkChanged xlinkDiff = (DiffXlinkChanged)added;
                    DoUpdateXlink((ClientXlink)xlinkDiff.Xlink, added.RevInfo, wkPath, added.ItemFSProtection);
                    mProgress.AddChangedPath(wkPath);
                    return;
                }

                DoUpdateNewItem(repSpec, added.RevInfo, wkPath, added.ItemFSProtection, added.IsDirectory);
                mProgress.AddAddedPath(wkPath);
            }
            catch (Exception e)
            {
                mProgress.AddErrorMessage(GetWorkspacePath(added.Path), e);

                if (added.IsDirectory)
                    mProgress.AddAppliedOperation();
            }
        }

        /// <summary>
        /// Both paths are stored on the difference only after the move succeeds, so the catch
        /// reports the previous SrcPath. The finally block invalidates the source entry and counts
        /// the operation either way.
        /// </summary>
        internal void MoveItem(RepositorySpec repSpec, DiffMoved moved, MergePathResolver pathResolver)
        {
            string srcWkPath = null;

            try
            {
                string srcCmPath = pathResolver.GetMovedSrcPath(moved);
                string dstCmPath = pathResolver.GetMovedDstPath(moved);

                srcWkPath = GetWorkspacePath(srcCmPath);
                string dstWkPath = GetWorkspacePath(dstCmPath);

                DoMoveItem(srcWkPath, dstWkPath);
                mProgress.AddMovedPath(srcWkPath, dstWkPath);

                moved.SetPath(dstCmPath);
                moved.SetSourcePath(srcCmPath);
            }
            catch (Exception e)
            {
                mProgress.AddErrorMessage(GetWorkspacePath(moved.SrcPath), e);
            }
            finally
            {
                mFsNodesCache.InvalidateFSEntry(srcWkPath);
                mProgress.AddAppliedOperation();
            }
        }

        internal void DownloadAll()
        {
            mDiskUpdater.Downloader.DownloadPending();
        }

        /// <summary>
        /// Ensures the directory exists on disk with the given protection, then records it in the
        /// workspace tree as an xlink node.
        /// </summary>
        void DoUpdateXlink(ClientXlink xlink, RevisionInfo revInfo, string wkPath, int fsProtection)
        {
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(wkPath);
            mDiskUpdater.LoadDirectoryOnDisk(wkPath, localNode, fsProtection);

            mWkTreeHandler.UpdateNode(mWkInfo,
                WorkspaceNodeBuilder.CreateXlinkNode(xlink.RepSpec, revInfo, null, wkPath, fsProtection, xlink));
        }

        void DoUpdateFsProtection(string wkPath, int fsProtection, bool bIsDirectory)
        {
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(wkPath);
            mDiskUpdater.SetItemFsProtection(wkPath, localNode, bIsDirectory, fsProtection);
            mWkTreeHandler.UpdateFsProtectionInWorkspaceTreeAndChangedTree(mWkInfo, wkPath, fsProtection);
        }

        /// <summary>
        /// The checks run in this order. Same content: only metadata and protection are updated.
        /// File missing on disk: create the parent and download. Local file can be kept as the head
        /// revision: update metadata and count the size as not downloaded. Locally changed: report
        /// and skip. Otherwise: download. For example, base hash A, head hash B and local hash B
        /// means same content, so nothing is downloaded.
        /// </summary>
        void DoUpdateFile(
            RepositorySpec repSpec,
            RevisionInfo headRev,
            RevisionInfo baseRev,
            string wkpath,
            int fsProtection)
        {
            FileLocalInfo localInfo = GetFileLocalInfo(wkpath);
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(wkpath);

            if (HasSameContent(baseRev, headRev, localInfo, wkpath))
            {
                UpdateNodeInWorkspaceTreeAndChangedTree(repSpec, headRev, localInfo, wkpath, fsProtection);
                mDiskUpdater.SetItemFsProtection(wkpath, localNode, false, fsProtection);
                return;
            }

            if (!mDiskUpdater.ExistFileOnDisk(wkpath, localNode))
            {
                EnsureParentDirectoryIsOnDisk(wkpath, mFsNodesCache);
                DownloadFile(repSpec, headRev, wkpath, localNode, fsProtection);
                return;
            }

            FileLocalInfo newFileLocalInfo;
            if (mDiskUpdater.TryPreserveFile(wkpath, headRev, localNode, fsProtection, out newFileLocalInfo))
            {
                UpdateNodeInWorkspaceTreeAndChangedTree(
                    repSpec, headRev, newFileLocalInfo, wkpath, fsProtection);
                mProgress.SetFileUneededToDownload(headRev.Size);
                return;
            }

            // TryPreserveFile may still return local info when it fails; its hash is passed on to
            // the change check.
            string newLocalHash = newFileLocalInfo == null ? null : newFileLocalInfo.Hash;
            if (mDiskUpdater.IsChanged(wkpath, localNode, localInfo, newLocalHash))
            {
                ReportChangedFile(
                    BaseCommandsLocalization.Name.ItemAlreadyChanged, wkpath);
                mProgress.SetFileUneededToDownload(headRev.Size);
                return;
            }

            DownloadFile(repSpec, headRev, wkpath, localNode, fsProtection);
        }

        /// <summary>
        /// Directories are created on disk and recorded. Files already on disk are kept when
        /// TryPreserveFile succeeds; otherwise they are downloaded.
        /// </summary>
        void DoUpdateNewItem(
            RepositorySpec repSpec, RevisionInfo revInfo, string wkPath, int fsProtection, bool bIsDir)
        {
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(wkPath);

            if (bIsDir)
            {
                mDiskUpdater.LoadDirectoryOnDisk(wkPath, localNode, fsProtection);
                UpdateNodeInWorkspaceTreeAndChangedTree(repSpec, revInfo, null, wkPath, fsProtection);
                return;
            }

            if (mDiskUpdater.ExistFileOnDisk(wkPath, localNode))
            {
                FileLocalInfo localInfo;

                if (mDiskUpdater.TryPreserveFile(wkPath, revInfo, localNode, fsProtection, out localInfo))
                {
                    UpdateNodeInWorkspaceTreeAndChangedTree(repSpec, revInfo, localInfo, wkPath, fsProtection);
                    mProgress.SetFileUneededToDownload(revInfo.Size);
                    return;
                }
            }

            mDiskUpdater.DownloadFileOnDisk(repSpec, revInfo, wkPath, localNode, fsProtection);
        }

        /// <summary>
        /// If something already exists at the destination and the move is not just a case change of
        /// the same name, that item is marked private before the move. In a case-only rename such
        /// as a.txt to A.txt, the node found at the destination can be the source itself.
        /// </summary>
        void DoMoveItem(string srcWkPath, string dstWkPath)
        {
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(dstWkPath);
            if (!localNode.IsMissing &&
                !PathHelper.IsCaseInsensitiveFsSameName(srcWkPath, dstWkPath))
                BaseServices.MarkAsPrivate(dstWkPath);

            BaseServices.MoveOnDisk(srcWkPath, dstWkPath);

            mWkTreeHandler.Move(mWkInfo, srcWkPath, dstWkPath);
        }

        void UnloadDirectory(string wkPath)
        {
            // While the workspace tree still lists children under the directory, both the disk
            // directory and its tree entry are kept.
            if (HasControlledEntries(wkPath))
                return;

            BaseServices.DeleteDirectoryIfEmtpy(wkPath);
            DeleteWorkspaceRevision(wkPath);
        }

        /// <summary>
        /// A file missing on disk only loses its tree entry. A locally changed file is reported and
        /// left in place, tree entry included. Otherwise both the file and the entry are deleted.
        /// </summary>
        void UnloadFile(RevisionInfo revInfo, string wkPath)
        {
            Codice.Client.Common.FsNode localNode = mFsNodesCache.GetFsNode(wkPath);

            if (localNode.IsMissing)
            {
                DeleteWorkspaceRevision(wkPath);
                return;
            }

            FileLocalInfo localInfo = GetFileLocalInfo(wkPath);
            if (mDiskUpdater.IsChanged(wkPath, localNode, localInfo, null))
            {
                ReportChangedFile(
                    BaseCommandsLocalization.Name.UnloadItemAlreadyChanged, wkPath);
                return;
            }

            BaseServices.DeleteFile(wkPath);
            DeleteWorkspaceRevision(wkPath);
        }

        /// <summary>
        /// The message shows the path relative to the workspace root.
        /// </summary>
        void ReportChangedFile(BaseCommandsLocalization.Name errorKey, string path)
        {
            string errorMessage = string.Format(
                BaseCommandsLocalization.GetString(errorKey),
                ConvertWkPathInRelativeWkPath(mWkInfo.ClientPath, path));

            mProgress.AddErrorMessage(path, errorMessage);
        }

        void DownloadFile(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            Codice.Client.Common.FsNode fsNode,
            int fsProtection)
        {
            // The read-only attribute is cleared before the download writes over the file.
            if (IsReadOnly(path, fsNode))
                BaseServices.SetNonReadOnlyAttributes(path);

            mDiskUpdater.DownloadFile(repSpec, revInfo, path, fsProtection);
        }

        void UpdateNodeInWorkspaceTreeAndChangedTree(
            RepositorySpec repSpec, RevisionInfo revInfo, FileLocalInfo localInfo, string path, int fsProtection)
        {
            mWkTreeHandler.UpdateNodeInWorkspaceTreeAndChangedTree(mWkInfo,
                WorkspaceNodeBuilder.CreateStandardNode(repSpec, revInfo, localInfo, path, fsProtection));
        }

        void DeleteWorkspaceRevision(string path)
        {
            mWkTreeHandler.DeleteWorkspaceRevisions(mWkInfo, new string[] { path });
        }

        bool HasControlledEntries(string path)
        {
            WorkspaceTreeNode wkTree = mWkTreeHandler.GetWorkspaceTree(mWkInfo, path, false);
            if (wkTree == null)
                return false;

            return wkTree.HasChildren;
        }

        /// <summary>
        /// A null base revision counts as the same content. Otherwise the content matches when the
        /// base hash or the local file hash equals the head hash. Example: base X, head Y, local Y
        /// gives true.
        /// </summary>
        bool HasSameContent(
            RevisionInfo localRev, RevisionInfo headRev, FileLocalInfo localInfo, string wkPath)
        {
            if (localRev == null)
                return true;

            if (localRev.Hash == headRev.Hash)
                return true;

            return localInfo.Hash == headRev.Hash;
        }

        FileLocalInfo GetFileLocalInfo(string wkPath)
        {
            WorkspaceTreeNode wkTreeNode = mWkTreeHandler.GetWorkspaceTree(mWkInfo, wkPath, false);
            if (wkTreeNode == null)
                return null;

            return wkTreeNode.LocalInfo;
        }

        /// <summary>
        /// Example: workspace /wk and item /wk/src/a.cs give src/a.cs. The +1 skips one separator,
        /// so the item must be under the workspace root.
        /// </summary>
        string ConvertWkPathInRelativeWkPath(string workspacePath, string itemPath)
        {
            if (PathHelper.IsSamePath(workspacePath, itemPath))
                return ".";

            return itemPath.Substring(workspacePath.Length + 1);
        }

        /// <summary>
        /// A missing file is never read-only. On Windows the cached node's flag is used; on other
        /// platforms the disk is queried.
        /// </summary>
        bool IsReadOnly(string path, Codice.Client.Common.FsNode fsNode)
        {
            if (fsNode.IsMissing)
                return false;

            if (PlatformIdentifier.IsWindows())
                return fsNode.ReadOnly;

            return BaseServices.IsReadOnly(path);
        }

        /// <summary>
        /// Null or empty paths are returned unchanged, which lets the catch handlers call this on
        /// paths that were never set.
        /// </summary>
        string GetWorkspacePath(string cmPath)
        {
            if (cmPath == null || cmPath == string.Empty)
                return cmPath;

            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);
        }

        static void EnsureParentDirectoryIsOnDisk(
            string fileWkPath, FsNodesCache fsNodesCache)
        {
            string dirWkPath = Path.GetDirectoryName(fileWkPath);
            Codice.Client.Common.FsNode parentFsNode = fsNodesCache.GetFsNode(dirWkPath);
            // The cache entry is invalidated only when CreateDirectoryOnDiskIfNeeded returns true.
            if (!DiskUpdater.CreateDirectoryOnDiskIfNeeded(dirWkPath, parentFsNode))
                return;

            fsNodesCache.InvalidateFSEntry(dirWkPath);
        }

        /// <summary>
        /// Disk state is cached for the life of this applier and updated only by the explicit
        /// invalidations above.
        /// </summary>
        FsNodesCache mFsNodesCache = new FsNodesCache();

        /// <summary>
        /// The handler is fetched from the current connection once, when the applier is
        /// constructed.
        /// </summary>
        IWorkspaceTreeHandler mWkTreeHandler =
            CmConnection.Get().GetWorkspaceTreeHandler();

        WorkspaceInfo mWkInfo;
        DiskUpdater mDiskUpdater;
        UpdateProgress mProgress;
    }
}
