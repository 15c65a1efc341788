/*
 * Decides what a merge should do with each workspace item already on disk, then carries that
 * decision out. GetDiskStatus inspects the node and the local file to choose a DiskStatus.
 * LoadItemOnDisk takes that status, reports messages, and then creates the directory, keeps the
 * local file, leaves it alone, or downloads the revision content. The item handler, downloader and
 * read-only setter are created lazily and reused for every later item. For a preserved file,
 * GetDiskStatus must run before LoadItemOnDisk, because it stores the local info that PreserveFile
 * reads.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge
{
    internal class ItemOnDiskLoader
    {
        /// <summary>
        /// Outcome of GetDiskStatus. LoadItemOnDisk skips the download for Directory, Preserve and
        /// KeepLocalDataAndCheckout, and downloads for the other statuses.
        /// </summary>
        internal enum DiskStatus
        {
            NotOnDisk,
            Directory,
            Preserve,
            Overwrite,
            MarkAsPrivate,
            KeepLocalDataAndCheckout
        }

        internal ItemOnDiskLoader(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ApplyMerge.INotifyMessage mergeNotifier,
            UpdateProgress updateProgress)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mNotifyMergeMessage = mergeNotifier;
            mUpdateProgress = updateProgress;
            mRevSpecResolver = new Common.RevisionSpecResolver();
        }

        internal void LoadItemOnDisk(WorkspaceTreeNode wkNode, DiskStatus diskStatus)
        {
            mNotifyMergeMessage.NotifyMerge(
                string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMsgMergeGoingtomerge),
                    wkNode.Name),
                "DO_COPIED", wkNode.Name);

            mNotifyMergeMessage.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.LoadedRevision),
                wkNode.Name, mRevSpecResolver.GetRevisionSpec(wkNode.RevInfo)));

            // Directory, Preserve and KeepLocalDataAndCheckout finish here. MarkAsPrivate breaks
            // out, so the download below still runs after the existing file is marked private.
            // NotOnDisk reaches the download directly.
            switch (diskStatus)
            {
                case DiskStatus.Directory:
                    ProcessDirectory(wkNode);
                    return;
                case DiskStatus.Preserve:
                    NotifyMessage(BaseCommandsLocalization.Name.LocalAndDownloadedSameFile, wkNode);
                    PreserveFile(wkNode);
                    return;
                case DiskStatus.KeepLocalDataAndCheckout:
                    NotifyMessage(BaseCommandsLocalization.Name.LocalContentCheckedOut, wkNode);
                    return;
                case DiskStatus.MarkAsPrivate:
                    NotifyMessage(BaseCommandsLocalization.Name.RenamedToDownloadFile, wkNode);
                    BaseServices.MarkAsPrivate(wkNode.Name);
                    break;
            }

            // Only Overwrite passes true; NotOnDisk and MarkAsPrivate both download with false.
            bool overwrite = diskStatus == DiskStatus.Overwrite;

            GetDownloader().Download(
                GetItemHandler(), wkNode, overwrite);
        }

        internal Codice.CM.Interfaces.IItemHandler GetItemHandler()
        {
            // Cached after the first call, so all items handled by this loader share one handler
            // for the repository server.
            if (mItemHandler != null)
                return mItemHandler;

            mItemHandler = CmConnection.Get().GetItemHandler(mRepSpec.Server);

            return mItemHandler;
        }

        internal IMergeDownloader GetDownloader()
        {
            if (mDownloader == null)
            {
                // Built with the same cached ReadOnlySetter that PreserveFile uses, so both paths
                // share one instance.
                mDownloader = BuildMergeDownloader.ForWorkspace(
                    mWkInfo, GetReadOnlySetter(), mUpdateProgress);
            }
            return mDownloader;
        }

        ReadOnlySetter GetReadOnlySetter()
        {
            if (mReadOnlySetter == null)
            {
                mReadOnlySetter = ReadOnlySetter.CreateForWorkspace(mWkInfo);
            }
            return mReadOnlySetter;
        }

        static bool CanPreserveFile(WorkspaceTreeNode wkNode)
        {
            // Symlinks are compared by hash only; their size is computed but not checked against
            // the revision.
            if (wkNode.RevInfo.Type == EnumRevisionType.enSymLink)
            {
                long symlinkSize;
                string symlinkHash;

                BaseServices.Symlink.CalcInfoPreservingTargetSeparator(
                    wkNode.Name, out symlinkSize, out symlinkHash);

                if (symlinkHash != wkNode.RevInfo.Hash)
                    return false;

                var localInfo = new FileLocalInfo(
                    System.DateTime.UtcNow, symlinkSize, symlinkHash);

                WorkspaceTreeNode.Raw.SetLocalInfo(wkNode, localInfo);
                return true;
            }

            // Size is compared first, so a mismatch avoids hashing the file.
            long fileSize = BaseServices.CalcFileSize(wkNode.Name, false);

            if (fileSize != wkNode.RevInfo.Size)
                return false;

            string fileHash = BaseServices.CalcFileHashCode(wkNode.Name);

            if (fileHash != wkNode.RevInfo.Hash)
                return false;

            // On a match the node's local info gets the current UTC time plus the measured size
            // and hash, which PreserveFile later reads back.
            var fileLocalInfo = new FileLocalInfo(
                System.DateTime.UtcNow, fileSize, fileHash);

            WorkspaceTreeNode.Raw.SetLocalInfo(wkNode, fileLocalInfo);

            return true;
        }

        internal DiskStatus GetDiskStatus(
            WorkspaceTreeNode wkNode,
            bool bAllowOverwrite,
            bool bKeepLocalDataAndCheckout,
            bool bIsDynamicWk)
        {
            // Checks run in priority order. A directory revision wins even when nothing exists on
            // disk, and a matching local file is preserved before either flag is consulted.
            // Example: an existing file whose hash differs, with both flags false, yields
            // MarkAsPrivate.
            if (wkNode.RevInfo.Type == EnumRevisionType.enDirectory)
                return DiskStatus.Directory;

            if (!BaseServices.FileExists(wkNode.Name))
                return DiskStatus.NotOnDisk;

            // Dynamic workspaces skip the content comparison, so an existing file there always
            // falls through to the flag checks.
            if (!bIsDynamicWk && CanPreserveFile(wkNode))
                return DiskStatus.Preserve;

            if (bKeepLocalDataAndCheckout)
                return DiskStatus.KeepLocalDataAndCheckout;

            return bAllowOverwrite ?
                DiskStatus.Overwrite :
                DiskStatus.MarkAsPrivate;
        }

        void NotifyMessage(
            BaseCommandsLocalization.Name messageKey,
            WorkspaceTreeNode wkNode)
        {
            mNotifyMergeMessage.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(messageKey),
                wkNode.Name, wkNode.RevInfo.Changeset));
        }

        /// <summary>
        /// Creates the directory only when it is missing, then applies the node's protection in
        /// either case.
        /// </summary>
        static void ProcessDirectory(WorkspaceTreeNode wkNode)
        {
            if (!BaseServices.DirectoryExists(wkNode.Name))
                BaseServices.CreateDirectory(wkNode.Name);

            BaseServices.SetItemFSProtection(wkNode.Name, true,
                wkNode.ItemFsProtection, true);
        }

        void PreserveFile(WorkspaceTreeNode wkNode)
        {
            System.DateTime lastModifiedDate =
                BaseServices.AdjustFile(
                    wkNode.Name,
                    wkNode.RevInfo,
                    true,
                    wkNode.ItemFsProtection,
                    GetReadOnlySetter().KeepWritable(wkNode.Name, wkNode.RevInfo));

            // Keeps the size and hash that CanPreserveFile stored and replaces only the timestamp
            // with the one AdjustFile returns.
            WorkspaceTreeNode.Raw.SetLocalInfo(wkNode, new FileLocalInfo(
                lastModifiedDate,
                wkNode.LocalInfo.Size,
                wkNode.LocalInfo.Hash));
        }

        Codice.CM.Interfaces.IItemHandler mItemHandler;
        IMergeDownloader mDownloader;
        ReadOnlySetter mReadOnlySetter;

        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;

        ApplyMerge.INotifyMessage mNotifyMergeMessage;
        UpdateProgress mUpdateProgress;

        Common.RevisionSpecResolver mRevSpecResolver;
    }
}
