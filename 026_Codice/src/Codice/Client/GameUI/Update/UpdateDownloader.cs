/*
 * Chooses and implements how an update puts file revisions into a workspace. A dynamic workspace
 * gets DynamicUpdateDownloader, which only collects file infos. On DownloadPending it writes each
 * one into the workspace tree, using the current UTC time plus the revision's size and hash. Any
 * other workspace gets UpdateDownloader, which sends files through the FileDownloader base and a
 * download queue wired to UpdateDownloaderActions. Those actions fix the attributes of written
 * files, update progress and errors, and store each correctly downloaded file in the workspace and
 * changed trees. ConfigurationFileInfo carries the item's filesystem protection value through the
 * download.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Download;
using Codice.Client.BaseCommands.Update;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Commands;

using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.GameUI.Update
{
    public static class BuildUpdateDownloader
    {
        public static IUpdateDownloader ForWorkspace(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            UpdateProgress progress)
        {
            if (IsDynamicWorkspace.Check(wkInfo))
                return new DynamicUpdateDownloader(wkInfo, wkTreeHandler);

            return new UpdateDownloader(wkInfo, wkTreeHandler, progress);
        }
    }

    public class UpdateDownloader : FileDownloader, IUpdateDownloader
    {
        public UpdateDownloader(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            UpdateProgress progress)
        {
            // The read-only setter is created once for each workspace and used later, when file
            // attributes are adjusted after writing.
            ReadOnlySetter readOnlySetter = ReadOnlySetter.CreateForWorkspace(wkInfo);

            mDownloadActions = new UpdateDownloaderActions(
                wkInfo, wkTreeHandler, progress, readOnlySetter);
        }

        /// <summary>
        /// Connects the queue to this instance's actions, so all progress and tree updates go
        /// through UpdateDownloaderActions.
        /// </summary>
        protected override DownloadQueue CreateQueue(
            IItemHandler itemHandler,
            RepositorySpec repSpec)
        {
            DownloadQueue queue = DownloadQueueBuilder.BuildDownloadQueue(
                repSpec,
                itemHandler,
                mDownloadActions,
                mRequestExternalDataPath);
            return queue;
        }

        void IUpdateDownloader.DownloadFile(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            int itemFsProtection,
            bool bFileExist)
        {
            ConfigurationFileInfo fileInfo = new ConfigurationFileInfo(
                repSpec,
                revInfo,
                path,
                itemFsProtection,
                bFileExist);

            // Item handlers are cached per server. Files handed to Download are written out when
            // DownloadPending calls DownloadAll.
            Download(mItemHandlerCache.Get(repSpec.Server), repSpec, fileInfo);
        }

        void IUpdateDownloader.DownloadPending()
        {
            DownloadAll();
        }

        IDownloadActions mDownloadActions;
        ItemHandlerCache mItemHandlerCache = new ItemHandlerCache();
    }

    public class DynamicUpdateDownloader : FileDownloader, IUpdateDownloader
    {
        public DynamicUpdateDownloader(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            mWkInfo = wkInfo;
            mWkTreeHandler = wkTreeHandler;
        }

        void IUpdateDownloader.DownloadFile(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            int itemFsProtection,
            bool bFileExist)
        {
            ConfigurationFileInfo fileInfo = new ConfigurationFileInfo(
                repSpec,
                revInfo,
                path,
                itemFsProtection,
                bFileExist);

            mFileInfos.Add(fileInfo);
        }

        void IUpdateDownloader.DownloadPending()
        {
            // Files are recorded with the time DownloadPending runs. No file data is written here,
            // only tree nodes.
            foreach (ConfigurationFileInfo fileInfo in mFileInfos)
            {
                FileLocalInfo fileLocalInfo = new FileLocalInfo(
                    DateTime.UtcNow,
                    fileInfo.RevInfo.Size,
                    fileInfo.RevInfo.Hash);

                mWkTreeHandler.UpdateNodeInWorkspaceTreeAndChangedTree(mWkInfo, WorkspaceNodeBuilder.CreateStandardNode(
                    fileInfo.RepSpec,
                    fileInfo.RevInfo,
                    fileLocalInfo,
                    fileInfo.outputfile,
                    fileInfo.ItemFSProtection));
            }

            // Clearing the list stops a later DownloadPending call from recording the same files
            // again.
            mFileInfos.Clear();
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceTreeHandler mWkTreeHandler;
        List<ConfigurationFileInfo> mFileInfos = new List<ConfigurationFileInfo>();
    }

    public class ConfigurationFileInfo : DownloadFileInfo
    {
        public readonly int ItemFSProtection;

        public ConfigurationFileInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            int itemFsProtection,
            bool bFileExist) :
            base(repSpec, revInfo, true, path, bFileExist)
        {
            ItemFSProtection = itemFsProtection;
            bWriteEmptyData = false;
        }
    }

    public class UpdateDownloaderActions : IDownloadActions
    {
        IWorkspaceTreeHandler mWkTreeHandler;
        WorkspaceInfo mWkInfo;
        UpdateProgress mProgress;
        ReadOnlySetter mReadOnlySetter;

        public UpdateDownloaderActions(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            UpdateProgress progress,
            ReadOnlySetter readOnlySetter)
        {
            mWkTreeHandler = wkTreeHandler;
            mWkInfo = wkInfo;
            mProgress = progress;
            mReadOnlySetter = readOnlySetter;
        }

        /// <summary>
        /// Acts only on files marked as written. With no setter the flag stays true. Otherwise it
        /// takes whatever KeepWritable returns. Infos that are not ConfigurationFileInfo pass -1 as
        /// the protection value. The timestamp returned by AdjustFile is stored back on the info.
        /// </summary>
        public void AdjustFileAttributes(DownloadFileInfo info)
        {
            if (!info.bWritten)
                return;

            bool bSetReadOnly = true;

            if (mReadOnlySetter != null)
                bSetReadOnly = mReadOnlySetter.KeepWritable(info.outputfile, info.RevInfo);

            ConfigurationFileInfo cfgInfo = info as ConfigurationFileInfo;

            DateTime createTime = BaseServices.AdjustFile(
                info.outputfile,
                info.RevInfo,
                info.bCalculateFileInfo,
                cfgInfo != null ? cfgInfo.ItemFSProtection : -1,
                bSetReadOnly);

            info.SetLocalFileTimestamp(createTime);
        }

        /// <summary>
        /// Every entry must be a ConfigurationFileInfo, because the foreach casts each one. Each
        /// file counts as downloaded even when it failed. Failed files are reported with their
        /// error and left out of the tree, and the elapsed time is added to the download timer.
        /// </summary>
        public void AfterFilesDownloaded(
            RepositoryInfo repInfo,
            IList<DownloadFileInfo> files)
        {
            int startTime = StatTimer.GetTime();

            foreach (ConfigurationFileInfo fileInfo in files)
            {
                mProgress.AddDownloadedFile();

                if (!fileInfo.IsCorrect)
                {
                    mProgress.AddErrorMessage(fileInfo.outputfile, fileInfo.error);
                    continue;
                }

                UpdateWorkspaceRevision(fileInfo);
            }

            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerDownload, startTime);
        }

        void UpdateWorkspaceRevision(ConfigurationFileInfo file)
        {
            mWkTreeHandler.UpdateNodeInWorkspaceTreeAndChangedTree(mWkInfo, WorkspaceNodeBuilder.CreateStandardNode(
                file.RepSpec,
                file.RevInfo,
                file.GetCalculatedLocalFileInfo(),
                file.outputfile,
                file.ItemFSProtection));
        }

        public void BeforeFilesDownloaded(RepositoryInfo repInfo, DownloadFileInfo[] data)
        {
            // Progress shows only the first file of the batch, and a null or empty batch changes
            // nothing.
            if (data == null || data.Length == 0)
                return;

            mProgress.SetCurrentFile(data[0].outputfile);
        }

        public bool IsCanceled()
        {
            return mProgress.IsCanceled;
        }

        public void BeforeBigFileSegmentDownloaded(RepositorySpec repSpec, DownloadFileInfo fileInfo)
        {
            mProgress.SetCurrentFile(fileInfo.outputfile);
        }

        public void UpdateDownloadedProgress(int size)
        {
            mProgress.AddDownloadedSize(size);
        }

        public void AddMissingFilesToDownload(int missingFilesToDownloadCount)
        {
            // A zero count is ignored, so progress is not touched.
            if (missingFilesToDownloadCount == 0)
                return;

            mProgress.AddMissingFilesToDownload(missingFilesToDownloadCount);
        }
    }
}
