/*
 * Groups files to download into work items and runs them on several threads. DownloadFile, which
 * callers may use from several threads, appends under mLock. A small file goes into the open
 * batch. A big file gets one item per segment, and all of its segments share one writer and one
 * segment counter. Flush takes the pending work and dequeues it in queue order through Run and
 * Process against the Downloader. It then reads each big file's counter to decide whether that
 * file is complete. Files whose data did not arrive go to CalculateMissingSources. The caller then
 * takes the sources with GetMissingFileSources, or marks the leftovers as errors with
 * SetMissingFilesAsErrors.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Queues the files to download from one repository. Small files are grouped in batches, each
    /// fetched in one request; a batch is closed when the next file would take it over one
    /// fragment (BaseServices.MAX_FRAGMET_SIZE). A big file goes alone, one work item per
    /// segment. Flush downloads the work in the order it was queued, using up to the given
    /// number of threads, and works out where the missing files can be found.
    /// </summary>
    public class DownloadQueue
    {
        public DownloadQueue(
            RepositoryInfo repInfo,
            Downloader downloader,
            EolConversionFilter eolConversionFilter,
            short downloadThreadsCount)
        {
            mRepInfo = repInfo;
            mDownloader = downloader;
            mEolConversionFilter = eolConversionFilter;
            // A count of zero or below becomes 1, so the work then runs on the caller's thread.
            mThreadsCount = Math.Max((short)1, downloadThreadsCount);
        }

        /// <summary>
        /// Takes effect for the work run by later Flush calls; the flag is passed to every download
        /// call and to the missing info calculation.
        /// </summary>
        public void EnableStopOnException()
        {
            mbStopOnException = true;
        }

        public void DisableStopOnException()
        {
            mbStopOnException = false;
        }

        public void DownloadFile(DownloadFileInfo fileInfo)
        {
            lock (mLock)
            {
                // A big file first closes the open batch, so the work items stay in the order the
                // files were queued.
                if (fileInfo.IsBigFile)
                {
                    EnqueueBigFile(fileInfo);
                    return;
                }

                // A file that alone exceeds a fragment still goes into an empty batch. Example
                // with a fragment of 100: a batch holding 70 gets a file of 40, and 110 > 100, so
                // the batch is closed and the 40 starts a new one.
                if (mCurrentBatch.Count > 0 &&
                    mCurrentBatchSize + fileInfo.RevInfo.Size > BaseServices.MAX_FRAGMET_SIZE)
                    CloseCurrentBatch();

                mCurrentBatch.Add(fileInfo);
                mCurrentBatchSize += fileInfo.RevInfo.Size;
            }
        }

        public void Flush()
        {
            List<object> work;
            List<BigFile> bigFiles;

            lock (mLock)
            {
                // Pending work is taken under the lock and the lists are reset, so files queued
                // while Run works wait for the next Flush.
                CloseCurrentBatch();
                work = new List<object>(mPendingWork);
                bigFiles = mPendingBigFiles;
                mPendingWork.Clear();
                mPendingBigFiles = new List<BigFile>();
            }

            List<DownloadFileInfo> missing = new List<DownloadFileInfo>();

            // Run throws the first error a worker hit, once all threads have stopped; the big
            // files and missing files below are then not handled.
            Run(work, missing);

            // Counters are read only after Run has joined every thread, so every segment that ran
            // has been counted. A big file with any missing segment is handed on whole.
            foreach (BigFile bigFile in bigFiles)
            {
                if (bigFile.Counter.HasMissing())
                {
                    missing.Add(bigFile.File);
                    continue;
                }

                mDownloaded.AddDownloaded(bigFile.File);
                mDownloader.NotifyBigFileDownloaded(bigFile.File);
            }

            // Replaces any sources from an earlier Flush that were not taken.
            mMissingSources = CalculateMissingSources(missing);
        }

        public List<DownloadMissingFilesDataSource> GetMissingFileSources()
        {
            // The files handed on are no longer missing here: they are downloaded from their
            // sources.
            List<DownloadMissingFilesDataSource> result = mMissingSources;
            mMissingSources = null;
            mDownloaded.GetAndClearMissingFiles();
            return result;
        }

        public void SetMissingFilesAsErrors()
        {
            // These files were not taken through GetMissingFileSources. Each gets a not-found
            // error and is listed as downloaded, so it is returned with the downloaded infos and
            // carries its error.
            foreach (DownloadFileInfo fileInfo in mDownloaded.GetAndClearMissingFiles())
            {
                fileInfo.error = DownloadMissingFileErrorMessageBuilder.GetNotFoundOnSourceError(
                    mRepInfo.Name, mRepInfo.Server, fileInfo.RevInfo, fileInfo.outputfile);

                mDownloaded.AddDownloaded(fileInfo);
            }
        }

        public List<string> GetDownloadedFiles()
        {
            return mDownloaded.GetDownloadedFiles();
        }

        public List<DownloadFileInfo> GetDownloadedFileInfos()
        {
            return mDownloaded.GetDownloadedFileInfos();
        }

        public List<DownloadFileInfo> GetAndClearDownloadedFileInfos()
        {
            return mDownloaded.GetAndClearDownloadedFileInfos();
        }

        void EnqueueBigFile(DownloadFileInfo fileInfo)
        {
            CloseCurrentBatch();

            ObjectDataWriter writer = ObjectDataWriter.Build(fileInfo, mEolConversionFilter);
            DownloadSegmentCounter counter = new DownloadSegmentCounter();

            // Ceiling division: a size of 2.5 fragments gives 3 segments, numbered 0 to 2; a size
            // of 0 gives none, so no segment work is queued.
            ulong segments = (ulong)((fileInfo.RevInfo.Size + BaseServices.MAX_FRAGMET_SIZE - 1)
                / BaseServices.MAX_FRAGMET_SIZE);

            for (ulong segment = 0; segment < segments; segment++)
            {
                mPendingWork.Add(DownloadSegmentInfo.BuildForBigFile(
                    fileInfo, segment, writer, counter));
            }

            // Every segment shares this counter, so Flush can tell from it whether the whole file
            // arrived.
            mPendingBigFiles.Add(new BigFile(fileInfo, counter));
        }

        void CloseCurrentBatch()
        {
            if (mCurrentBatch.Count == 0)
                return;

            // The batch is copied to an array, so clearing the list leaves the queued item intact.
            mPendingWork.Add(mCurrentBatch.ToArray());
            mCurrentBatch.Clear();
            mCurrentBatchSize = 0;
        }

        /// <summary>
        /// Workers share one queue and dequeue under its lock. Each worker stops when the queue is
        /// empty, when an error was recorded or when the downloader reports a cancel. Items already
        /// taken finish; the rest stay undone.
        /// </summary>
        void Run(List<object> work, List<DownloadFileInfo> missing)
        {
            Queue<object> queue = new Queue<object>(work);
            Exception error = null;
            // Captured on the calling thread before any worker starts.
            CmCallContext callContext = CmCallContext.Current.Get();

            ThreadStart worker = delegate
            {
                // New threads do not inherit the caller's call context, which each request sends.
                if (!CmCallContext.Current.IsInitialized())
                    CmCallContext.Current.Set(callContext);

                while (true)
                {
                    object item;

                    lock (queue)
                    {
                        if (queue.Count == 0 || error != null || mDownloader.IsCanceled())
                            return;

                        item = queue.Dequeue();
                    }

                    try
                    {
                        Process(item, missing);
                    }
                    catch (Exception ex)
                    {
                        // Only the first error is kept; later ones are dropped.
                        lock (queue)
                        {
                            if (error == null)
                                error = ex;
                        }
                    }
                }
            };

            // Never more threads than items. With one item or none, the worker runs on the
            // caller's thread, and with none it returns at once.
            int threadsCount = Math.Min(mThreadsCount, work.Count);

            if (threadsCount <= 1)
            {
                worker();
            }
            else
            {
                List<Thread> threads = new List<Thread>();

                for (int i = 0; i < threadsCount; i++)
                {
                    Thread thread = new Thread(worker);
                    // Background threads do not keep the process alive; the Join below still waits
                    // for each one.
                    thread.IsBackground = true;
                    thread.Start();
                    threads.Add(thread);
                }

                foreach (Thread thread in threads)
                    thread.Join();
            }

            if (error != null)
                throw error;
        }

        void Process(object item, List<DownloadFileInfo> missing)
        {
            // An item is either a batch array or a DownloadSegmentInfo; anything else fails the
            // cast below.
            DownloadFileInfo[] batch = item as DownloadFileInfo[];

            if (batch != null)
            {
                List<DownloadFileInfo> batchMissing =
                    mDownloader.DownloadSmallFiles(batch, mDownloaded, mbStopOnException);

                // Workers add to the shared list concurrently, hence the lock.
                lock (missing)
                    missing.AddRange(batchMissing);

                return;
            }

            DownloadSegmentInfo segment = (DownloadSegmentInfo)item;

            // DownloadSegment returns true when the data did not arrive.
            if (mDownloader.DownloadSegment(segment, mbStopOnException))
                segment.SegmentCounter.IncrementMissing();
            else
                segment.SegmentCounter.IncrementDownloaded();
        }

        List<DownloadMissingFilesDataSource> CalculateMissingSources(
            List<DownloadFileInfo> missing)
        {
            DownloadMissingInfoCalculator.Result result =
                DownloadMissingInfoCalculator.CalculateMissingInfo(
                    mRepInfo, missing, mbStopOnException);

            // With no result there are no sources, and nothing is registered as missing.
            if (result == null)
                return null;

            // Files with no source to fetch from are recorded as downloaded, so they appear among
            // the downloaded infos.
            mDownloaded.AddDownloadRange(result.MissingFilesWithoutAvailableData);

            int count = 0;
            foreach (DownloadMissingFilesDataSource source in result.MissingFilesSources)
            {
                // Files with a source stay registered as missing until GetMissingFileSources takes
                // them or SetMissingFilesAsErrors marks them.
                mDownloaded.AddMissingRange(source.Files);
                count += source.Files.Count;
            }

            if (count > 0)
                mDownloader.NotifyMissingFilesToDownload(count);

            return result.MissingFilesSources;
        }

        /// <summary>
        /// Pairs a big file with the counter its segments update.
        /// </summary>
        class BigFile
        {
            internal readonly DownloadFileInfo File;
            internal readonly DownloadSegmentCounter Counter;

            internal BigFile(DownloadFileInfo file, DownloadSegmentCounter counter)
            {
                File = file;
                Counter = counter;
            }
        }

        readonly RepositoryInfo mRepInfo;
        readonly Downloader mDownloader;
        readonly EolConversionFilter mEolConversionFilter;
        readonly short mThreadsCount;
        readonly DownloadedFiles mDownloaded = new DownloadedFiles();
        /// <summary>
        /// Guards the open batch and the pending lists; mDownloaded and mMissingSources are not
        /// under it.
        /// </summary>
        readonly object mLock = new object();

        readonly List<DownloadFileInfo> mCurrentBatch = new List<DownloadFileInfo>();
        long mCurrentBatchSize;
        /// <summary>
        /// Holds DownloadFileInfo[] batches and DownloadSegmentInfo items in the order they were
        /// queued.
        /// </summary>
        readonly List<object> mPendingWork = new List<object>();
        List<BigFile> mPendingBigFiles = new List<BigFile>();
        List<DownloadMissingFilesDataSource> mMissingSources;
        bool mbStopOnException;
    }
}
