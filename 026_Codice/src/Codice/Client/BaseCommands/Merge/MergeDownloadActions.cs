/*
 * Callbacks the download queue runs for merge downloads. After a file is written, it fixes the
 * file's attributes and timestamp. After a batch, it stores each file's calculated local info on
 * its workspace tree node. Along the way it reports sizes and counts to an optional progress
 * object. Every progress method does nothing when no progress object was given, and cancellation
 * is never requested.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class MergeDownloadActions : IDownloadActions
    {
        public MergeDownloadActions(
            ReadOnlySetter readOnlySetter,
            UpdateProgress progress)
        {
            mReadOnlySetter = readOnlySetter;
            mProgress = progress;
        }

        /// <summary>
        /// Files that were not written are left untouched. Whether the file stays writable comes
        /// from the node's protection setting together with ReadOnlySetter.KeepWritable for this
        /// file and revision.
        /// </summary>
        public void AdjustFileAttributes(DownloadFileInfo info)
        {
            if (!info.bWritten)
                return;

            MergeDownloadFileInfo mergeInfo = (MergeDownloadFileInfo)info;

            System.DateTime wrkspcTimestamp = BaseServices.AdjustFile(
                info.outputfile,
                info.RevInfo,
                true,
                mergeInfo.WkNode.ItemFsProtection,
                mReadOnlySetter.KeepWritable(
                    info.outputfile,
                    info.RevInfo));

            //the file attributes setting done by AdjustFile can change the write time,
            //so the local file timestamps are recalculated with the new value.
            info.SetLocalFileTimestamp(wrkspcTimestamp);
        }

        public void BeforeBigFileSegmentDownloaded(
            RepositorySpec repSpec,
            DownloadFileInfo fileInfo)
        {
            if (mProgress == null)
                return;

            mProgress.SetCurrentFile(fileInfo.outputfile);
            mProgress.SetCurrentSize(fileInfo.RevInfo.Size);
        }

        public void UpdateDownloadedProgress(int size)
        {
            if (mProgress == null)
                return;

            mProgress.AddDownloadedSize(size);
        }

        /// <summary>
        /// A single file shows its path and revision size. A batch shows its file count as the
        /// current-file text, with the combined size, so a batch of three files displays as 3.
        /// </summary>
        public void BeforeFilesDownloaded(RepositoryInfo repInfo, DownloadFileInfo[] files)
        {
            if (mProgress == null)
                return;

            if (files == null || files.Length == 0)
                return;

            if (files.Length == 1)
            {
                mProgress.SetCurrentFile(files[0].outputfile);
                mProgress.SetCurrentSize(files[0].RevInfo.Size);
                return;
            }

            mProgress.SetCurrentFile(files.Length.ToString());
            mProgress.SetCurrentSize(GetDownloadSize.FromFiles(files));
        }

        public void AfterFilesDownloaded(
          RepositoryInfo repInfo, IList<DownloadFileInfo> data)
        {
            // Each entry is cast to MergeDownloadFileInfo, so the queue may only hold entries
            // created by MergeDownloader. Every entry counts as one downloaded file, and its node
            // receives the local info calculated for it.
            foreach (MergeDownloadFileInfo info in data)
            {
                if (mProgress != null)
                    mProgress.AddDownloadedFile();

                WorkspaceTreeNode.Raw.SetLocalInfo(info.WkNode, info.GetCalculatedLocalFileInfo());
            }
        }

        public void AddMissingFilesToDownload(int missingFilesToDownloadCount)
        {
            if (mProgress == null)
                return;

            if (missingFilesToDownloadCount == 0)
                return;

            mProgress.AddMissingFilesToDownload(missingFilesToDownloadCount);
        }

        public bool IsCanceled()
        {
            return false;
        }

        readonly ReadOnlySetter mReadOnlySetter;
        readonly UpdateProgress mProgress;
    }
}
