/*
 * Does the disk side of loading and unloading items during an update. Loading a directory makes
 * sure it exists and sets its protection. Loading a file either keeps an existing file whose size
 * and hash match the revision, or passes the path to the IUpdateDownloader after marking anything
 * already there as private. Unloading deletes only files unchanged against their recorded local
 * info and removes a directory only if it is empty, so modified or private content stays on disk.
 * Each unloaded file and directory adds one applied operation to the shared UpdateProgress.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Update
{
    internal class DiskUpdater
    {
        internal IUpdateDownloader Downloader { get { return mDownloader; } }

        internal DiskUpdater(IUpdateDownloader downloader, UpdateProgress progress)
        {
            mProgress = progress;
            mDownloader = downloader;
        }

        internal void DownloadFileOnDisk(RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            FsNode fsNode,
            int itemFsProtection)
        {
            // Whatever already occupies the path, whether a directory or a file, is marked private
            // before the download replaces it.
            if (ExistsDirectoryOnDisk(fsNode)
                || ExistFileOnDisk(path, fsNode))
            {
                BaseServices.MarkAsPrivate(path);
            }

            DownloadFile(repSpec, revInfo, path, itemFsProtection);
        }

        internal void LoadDirectoryOnDisk(
            string path,
            FsNode fsNode,
            int fsProtection)
        {
            FSUnsupportedFilter.CheckTrailingDots(path);

            CreateDirectoryOnDiskIfNeeded(path, fsNode);

            // Missing items are ignored here, unlike SetItemFsProtection, which passes false.
            BaseServices.SetItemFSProtection(
                path, true, fsProtection, /*bIgnoreItemNotFound*/true);
        }

        /// <summary>
        /// Protection is applied only when the disk entry exists and is of the expected kind. A
        /// mismatch is skipped silently.
        /// </summary>
        internal void SetItemFsProtection(
            string path, FsNode fsNode, bool bIsDirectory, int fsProtection)
        {
            if (fsNode.IsMissing)
                return;

            if (!(fsNode.IsDir == bIsDirectory))
                return;

            BaseServices.SetItemFSProtection(
                path, bIsDirectory, fsProtection, false);
        }

        internal void UnloadFromDisk(string path, ConfigurationTreeNode node, FsNode fsNode)
        {
            if (node.IsDirectory)
            {
                UnloadDirectoryFromDisk(path, node);
                return;
            }

            UnloadFileFromDisk(path, node, fsNode);
        }

        /// <summary>
        /// Recurses depth-first. Files use their parent's listing, while each subdirectory reads
        /// its own. Cancellation is checked only when a directory is entered.
        /// </summary>
        void UnloadDirectoryFromDisk(string path, ConfigurationTreeNode node)
        {
            if (mProgress.IsCanceled)
                return;

            // A leaf directory is still removed only if it is empty and counts as one operation.
            if (!node.HasChildren)
            {
                BaseServices.DeleteDirectoryIfEmtpy(path);
                mProgress.AddAppliedOperation();

                return;
            }

            ChildrenFsNodes children = new ChildrenFsNodes(path, mFsReader);

            string childPath;
            FsNode childFsNode;
            foreach (ConfigurationTreeNode child in node.Children)
            {
                childPath = Path.Combine(path, child.Name);
                if (!child.IsDirectory)
                {
                    childFsNode = children.GetFsNode(child.Name);
                    UnloadFileFromDisk(childPath, child, childFsNode);
                    continue;
                }

                UnloadDirectoryFromDisk(childPath, child);
            }

            BaseServices.DeleteDirectoryIfEmtpy(path);
            mProgress.AddAppliedOperation();
        }

        /// <summary>
        /// Requires a file already on disk. On success the node's local info is replaced with the
        /// preserved file's timestamp, size and hash.
        /// </summary>
        internal bool TryPreserveFile(string path, ConfigurationTreeNode cfgNode, FsNode fsNode)
        {
            if (!ExistFileOnDisk(path, fsNode))
                return false;

            FileLocalInfo localInfo;
            if (!TryPreserveFile(
                path, cfgNode.RevInfo, fsNode, cfgNode.ItemFsProtection, out localInfo))
            {
                return false;
            }

            cfgNode.SetLocalInfo(localInfo);
            return true;
        }

        internal bool TryPreserveFile(
            string path,
            RevisionInfo revInfo,
            FsNode fsNode,
            int itemFsProtection,
            out FileLocalInfo localInfo)
        {
            // For ordinary files a size mismatch rejects the file without hashing it. Symlinks
            // skip the size check and are always hashed.
            if (!IsSymlink(revInfo))
            {
                if (fsNode.Size != revInfo.Size)
                {
                    localInfo = null;
                    return false;
                }
            }

            string hash = BaseServices.CalcHashCode(path);

            // On a hash mismatch localInfo is still filled from disk, but false is returned. The
            // node overload above discards it.
            if (hash != revInfo.Hash)
            {
                localInfo = new FileLocalInfo(
                    DateTime.UtcNow, fsNode.Size, hash);
                return false;
            }

            // When the content matches, only the timestamp and protection are adjusted, and that
            // timestamp goes into the new local info.
            DateTime timestamp = BaseServices.AdjustFile(
                path,
                revInfo,
                true /*bModifyOnlyTimestamp*/,
                itemFsProtection,
                true /*ignoreItemNotFound*/);

            localInfo = new FileLocalInfo(
                timestamp, fsNode.Size, hash);

            return true;
        }

        internal bool IsChanged(
            string path,
            FsNode fsNode,
            FileLocalInfo wkLocalInfo,
            string diskHash)
        {
            if (fsNode.Size == 0
                && wkLocalInfo.Hash == string.Empty)
                return false;

            // A precomputed disk hash is compared directly. Otherwise ChangedFileChecker decides,
            // with file time considered.
            if (diskHash != null)
                return wkLocalInfo.Hash != diskHash;

            return ChangedFileChecker.IsChangedFsNode(
                wkLocalInfo, path, fsNode, false);
        }

        internal void DownloadFile(RepositorySpec repSpec, RevisionInfo revInfo, string path, int itemFsProtection)
        {
            mDownloader.DownloadFile(
                repSpec, revInfo, path, itemFsProtection,
                false /*bMustTrySymlink*/);
        }

        /// <summary>
        /// A symlink entry counts only if a symlink is really at the path. A directory never counts
        /// as a file.
        /// </summary>
        internal bool ExistFileOnDisk(string path, FsNode fsNode)
        {
            if (fsNode.IsMissing)
                return false;

            if (fsNode.IsSymlink)
                return BaseServices.Symlink.IsSymlinkOnDisk(path);

            return !fsNode.IsDir;
        }

        /// <summary>
        /// Returns true when a directory was created. A non-directory at the path is marked private
        /// first, then the directory is created.
        /// </summary>
        internal static bool CreateDirectoryOnDiskIfNeeded(string path, FsNode fsNode)
        {
            if (fsNode.IsMissing)
            {
                BaseServices.CreateDirectory(path);
                return true;
            }

            if (fsNode.IsDir)
                return false;

            BaseServices.MarkAsPrivate(path);
            BaseServices.CreateDirectory(path);
            return true;
        }

        void UnloadFileFromDisk(
            string path, ConfigurationTreeNode node, FsNode fsNode)
        {
            // The change check ignores file time. The operation is counted whether or not the file
            // was deleted.
            if (ExistFileOnDisk(path, fsNode)
                && !IsChanged(path, node, fsNode))
            {
                if (fsNode.IsSymlink)
                    BaseServices.Symlink.Delete(path);
                else
                    BaseServices.DeleteFile(path);
            }

            mProgress.AddAppliedOperation();
        }

        bool IsChanged(
            string path, ConfigurationTreeNode node, FsNode fsNode)
        {
            return ChangedFileChecker.IsChangedFsNode(
                node.LocalInfo, path, fsNode, /*bIgnoreFileTime*/true);
        }

        bool ExistsDirectoryOnDisk(FsNode fsNode)
        {
            if (fsNode.IsMissing)
                return false;

            return fsNode.IsDir;
        }

        bool IsSymlink(RevisionInfo revInfo)
        {
            return revInfo.Type == EnumRevisionType.enSymLink;
        }

        FsReader mFsReader = new FsReader();
        IUpdateDownloader mDownloader;
        UpdateProgress mProgress;
    }
}
