/*
 * Queues merge downloads per repository and downloads them on demand. Download wraps each node in
 * a MergeDownloadFileInfo and hands it to the base FileDownloader, whose queues are built here by
 * CreateQueue with MergeDownloadActions callbacks. DownloadPending runs every queue. After that,
 * GetFailedDownloadedFileInfo reports the entries of one repository's queue that did not finish
 * correctly. The stop-on-exception flag reaches the queues that already exist as well as those
 * created later.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class MergeDownloader : Download.FileDownloader, IMergeDownloader
    {
        internal MergeDownloader(
            ReadOnlySetter readOnlySetter,
            UpdateProgress progress)
            : base(true)
        {
            mReadOnlySetter = readOnlySetter;
            mProgress = progress;
        }

        /// <summary>
        /// A queue created after EnableStopOnException inherits the setting here, so queues made
        /// later match the current flag.
        /// </summary>
        protected override DownloadQueue CreateQueue(
            IItemHandler itemHandler,
            RepositorySpec repSpec)
        {
            DownloadQueue queue = DownloadQueueBuilder.BuildDownloadQueue(
                repSpec, itemHandler, new MergeDownloadActions(mReadOnlySetter, mProgress),
                mRequestExternalDataPath);

            if (mbStopOnException)
                queue.EnableStopOnException();

            return queue;
        }

        void IMergeDownloader.Download(
            IItemHandler itemHandler,
            WorkspaceTreeNode wkNode,
            bool bFileExists)
        {
            MergeDownloadFileInfo downloadFileInfo = new MergeDownloadFileInfo(
                wkNode.RepSpec, wkNode, bFileExists);

            Download(itemHandler, wkNode.RepSpec, downloadFileInfo);
        }

        void IMergeDownloader.DownloadPending()
        {
            DownloadAll();
        }

        List<MergeDownloadFileInfo> IMergeDownloader.GetFailedDownloadedFileInfo(
            RepositorySpec repSpec)
        {
            List<MergeDownloadFileInfo> failedList = new List<MergeDownloadFileInfo>();

            DownloadQueue ownerQueue;
            // With no queue for this repository, the list comes back empty.
            if (!mQueues.TryGetQueue(repSpec, out ownerQueue))
                return failedList;

            foreach (DownloadFileInfo fileInfo in ownerQueue.GetDownloadedFileInfos())
            {
                if (fileInfo.IsCorrect)
                    continue;

                failedList.Add((MergeDownloadFileInfo)fileInfo);
            }

            return failedList;
        }

        void IMergeDownloader.EnableStopOnException()
        {
            // The flag and the existing queues change together under mCreationQueuesLock, working
            // over a copy of the queue list. Calling this again while already enabled returns
            // early and does nothing; DisableStopOnException mirrors this.
            lock (mCreationQueuesLock)
            {
                if (mbStopOnException)
                    return;

                mbStopOnException = true;

                foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
                    queue.EnableStopOnException();
            }
        }

        void IMergeDownloader.DisableStopOnException()
        {
            lock (mCreationQueuesLock)
            {
                if (!mbStopOnException)
                    return;

                mbStopOnException = false;

                foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
                    queue.DisableStopOnException();
            }
        }

        private ReadOnlySetter mReadOnlySetter;
        private UpdateProgress mProgress;
    }
}
