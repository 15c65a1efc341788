/*
 * Downloads revisions to local files through one download queue per repository, kept in a shared
 * cache and created on first use. Download calls only enqueue files, and DownloadAll must then be
 * called to flush every queue. DownloadAll re-enqueues any files the queues report as missing,
 * using an item handler for their server, and then flushes again, this time marking still-missing
 * files as errors. The downloaded-files getters read the results from every available queue
 * afterwards.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download
{
    public class FileDownloader
    {
        public FileDownloader()
            : this(false)
        {
        }

        /// <summary>
        /// Takes the per-repository thread count from the client configuration's download pool
        /// size.
        /// </summary>
        public FileDownloader(bool bStopOnException)
            : this (
                ClientConfig.Get().GetDownloadPoolSize(),
                bStopOnException)
        {
        }

        public void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputfile)
        {
            Download(itemHandler, repSpec, revInfo, outputfile, null);
        }

        public void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputfile,
            IDataDecryptor decryptor)
        {
            // Records whether outputfile already exists at the moment the file is enqueued.
            DownloadFileInfo fileInfo = new DownloadFileInfo(
                repSpec, revInfo, false, outputfile, BaseServices.FileExists(outputfile));

            Download(itemHandler, repSpec, fileInfo, decryptor);
        }

        public void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            DownloadFileInfo fileInfo)
        {
            Download(itemHandler, repSpec, fileInfo, null);
        }

        public void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            DownloadFileInfo fileInfo,
            IDataDecryptor decryptor)
        {
            // A decryptor only matters when this call creates the queue, since later calls for the
            // same repSpec get the cached queue whatever decryptor they pass.
            DownloadQueue queue = GetQueue(itemHandler, repSpec, decryptor);
            queue.DownloadFile(fileInfo);
        }

        public void DownloadAll()
        {
            List<DownloadMissingFilesDataSource> missingSources =
                FlushAllQueuesAllowingMissingFiles();

            // With nothing missing, the second flush and the marking of missing files as errors
            // are both skipped.
            if (missingSources.Count == 0)
                return;

            // Re-enqueuing may create queues for repositories not seen before. The next step still
            // reaches them because it takes a new copy of the queue list.
            DownloadMissingFiles(missingSources);

            FlushAllQueuesDisallowingMissingFiles();
        }

        public List<string> GetDownloadedFiles()
        {
            List<string> downloadedFiles = new List<string>();

            foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
                downloadedFiles.AddRange(queue.GetDownloadedFiles());

            return downloadedFiles;
        }

        public List<DownloadFileInfo> GetDownloadedFileInfos()
        {
            List<DownloadFileInfo> downloadedFileInfo = new List<DownloadFileInfo>();

            foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
                downloadedFileInfo.AddRange(queue.GetDownloadedFileInfos());

            return downloadedFileInfo;
        }

        /// <summary>
        /// Same gathering as GetDownloadedFileInfos, but each queue also clears what it returns, so
        /// a repeated call does not report the same files twice.
        /// </summary>
        public List<DownloadFileInfo> GetAndClearDownloadedFileInfos()
        {
            List<DownloadFileInfo> downloadedFileInfo = new List<DownloadFileInfo>();

            foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
            {
                downloadedFileInfo.AddRange(queue.GetAndClearDownloadedFileInfos());
            }

            return downloadedFileInfo;
        }

        /// <summary>
        /// Overridable factory used when no decryptor is given; the private overload below differs
        /// only by passing the decryptor to the builder.
        /// </summary>
        protected virtual DownloadQueue CreateQueue(
            IItemHandler itemHandler,
            RepositorySpec repSpec)
        {
            return DownloadQueueBuilder.BuildDownloadQueue(
                repSpec,
                itemHandler,
                null,
                true,
                mDownloadThreadsCountPerRepository,
                mRequestExternalDataPath);
        }

        private DownloadQueue CreateQueue(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            IDataDecryptor decryptor)
        {
            return DownloadQueueBuilder.BuildDownloadQueue(
                repSpec,
                itemHandler,
                null,
                true,
                mDownloadThreadsCountPerRepository,
                decryptor,
                mRequestExternalDataPath);
        }

        /// <summary>
        /// Flushes each queue in turn and gathers the missing-file sources it reports; a queue
        /// reporting null or an empty list contributes nothing.
        /// </summary>
        private List<DownloadMissingFilesDataSource> FlushAllQueuesAllowingMissingFiles()
        {
            List<DownloadMissingFilesDataSource> missingSources = new List<DownloadMissingFilesDataSource>();

            foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
            {
                queue.Flush();

                List<DownloadMissingFilesDataSource> downloadMissingFilesDataSources =
                    queue.GetMissingFileSources();

                if (downloadMissingFilesDataSources == null || downloadMissingFilesDataSources.Count == 0)
                    continue;

                missingSources.AddRange(downloadMissingFilesDataSources);
            }

            return missingSources;
        }

        private void DownloadMissingFiles(List<DownloadMissingFilesDataSource> missingSources)
        {
            foreach (DownloadMissingFilesDataSource missingSource in missingSources)
            {
                // Gets an item handler for the server of each source's repository, then
                // re-enqueues every file of that source through Download into the repository's
                // queue.
                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(missingSource.RepSpec.Server);

                foreach (DownloadFileInfo fileInfo in missingSource.Files)
                    Download(itemHandler, missingSource.RepSpec, fileInfo);
            }
        }

        private void FlushAllQueuesDisallowingMissingFiles()
        {
            foreach (DownloadQueue queue in mQueues.GetAvailableQueuesCopy())
            {
                queue.Flush();
                // After this second flush, any file still missing is reported as an error instead
                // of being retried.
                queue.SetMissingFilesAsErrors();
            }
        }

        private DownloadQueue GetQueue(IItemHandler itemHandler, RepositorySpec repSpec, IDataDecryptor decryptor)
        {
            DownloadQueue queue;

            // Double-checked locking: a lock-free lookup serves the common case. The lookup is
            // repeated inside the lock so that two threads racing for the same repSpec create only
            // one queue.
            if (mQueues.TryGetQueue(repSpec, out queue))
                return queue;

            lock (mCreationQueuesLock)
            {
                if (mQueues.TryGetQueue(repSpec, out queue))
                    return queue;

                try
                {
                    queue = (decryptor != null) ?
                        CreateQueue(itemHandler, repSpec, decryptor) :
                        CreateQueue(itemHandler, repSpec);

                    mQueues.AddQueue(repSpec, queue);

                    return queue;
                }
                catch (System.Exception ex)
                {
                    // A failed creation is recorded against that repSpec before the exception is
                    // rethrown to the caller.
                    mQueues.AddNotAvailableQueue(repSpec, ex);
                    throw;
                }
            }
        }

        public FileDownloader(short downloadThreadsCountPerRepository, bool bStopOnException)
        {
            mbStopOnException = bStopOnException;
            mDownloadThreadsCountPerRepository = downloadThreadsCountPerRepository;
        }

        protected bool mbStopOnException;
        /// <summary>
        /// Thread count handed to every queue this downloader builds.
        /// </summary>
        protected readonly short mDownloadThreadsCountPerRepository;
        protected DownloadQueuesCache mQueues = new DownloadQueuesCache();
        protected ExternalData.RequestExternalDataPath mRequestExternalDataPath =
            new ExternalData.RequestExternalDataPath();
        /// <summary>
        /// Serializes queue creation in GetQueue only; the first cache lookup does not take it.
        /// </summary>
        protected object mCreationQueuesLock = new object();
    }
}
