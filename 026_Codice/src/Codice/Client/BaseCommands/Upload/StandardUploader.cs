/*
 * Uploads compressed fragments to the server from several thread-pool workers and reports
 * progress. BuildStandardUploader starts the configured number of UploadDataThread workers. Each
 * worker dequeues blocks, sends them through SetObjectsData, and returns their pooled buffers. It
 * then reports to the barrier when the queue yields null, when a cancel is seen, or when a call
 * fails. Progress readers add the total of finished blocks to the live byte counters of blocks in
 * flight, which are kept in mIndexedUploaderInfo under mSyncLock. WaitForFinish blocks until every
 * worker has exited.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.Upload
{
    public class StandardUploader : IDataUploader
    {
        /// <summary>
        /// Measures one in-flight block as the growth of the handler's sent-bytes counter since the
        /// block began, clamped to the range 0 through the block size.
        /// </summary>
        private class UploaderInfo
        {
            private IItemHandler mHandler;
            private ulong mProxyUploadedBytesAtTheStart;
            private long mBlockSize;

            internal long GetUploadedSize()
            {
                // The subtraction is done in ulong before the cast. A start of 1000 with a current
                // value of 1600 and a block of 500 gives 600, which is clamped to 500. If the
                // counter drops, say from 1000 to 400, the wrapped value casts to -600 and returns
                // 0.
                long uploadedSize = (long)(CmConnection.GetSentBytes(mHandler) - mProxyUploadedBytesAtTheStart);

                if (uploadedSize < 0)
                    return 0;

                if (uploadedSize > mBlockSize)
                    return mBlockSize;

                return uploadedSize;
            }

            internal UploaderInfo(IItemHandler handler, long blockSize)
            {
                mHandler = handler;
                mProxyUploadedBytesAtTheStart = CmConnection.GetSentBytes(handler);
                mBlockSize = blockSize;
            }
        }

        private StandardUploader(
            RepositoryInfo repInfo,
            FragmentQueue compressedFragments,
            FileUploadProgress progress,
            CmCallContext callContext,
            int numUploaders)
        {
            mRepInfo = repInfo;
            mCompressedFragments = compressedFragments;
            mProgress = progress;
            mUploaderThreadsBarrier = new RunningThreadsBarrier(numUploaders);
            // With more than one worker, the single current-block details are not tracked.
            // Progress then only reports how many blocks are in flight.
            mbIsParallelUpload = numUploaders > 1;
            mCurrentCallContext = callContext;
        }

        internal static IDataUploader BuildStandardUploader(
            RepositoryInfo repInfo,
            FragmentQueue compressedFragments,
            FileUploadProgress progress,
            CmCallContext callContext)
        {
            int numUploaders = ClientConfig.Get().GetUploadDataThreadCount();

            StandardUploader stdUploader = new StandardUploader(
                repInfo, compressedFragments, progress, callContext, numUploaders);

            // Each worker receives its loop index as state. UploadData uses that index as its key
            // in mIndexedUploaderInfo.
            for (int i = 0; i < numUploaders; i++)
                ThreadPool.QueueUserWorkItem(stdUploader.UploadDataThread, i);

            return stdUploader;
        }

        /// <summary>
        /// The finished total is read with Interlocked because workers add to it without the lock.
        /// The live counters are summed under mSyncLock while entries may be added or removed.
        /// </summary>
        long IDataUploader.GetUploadedSize()
        {
            long uploadedSizeFromFinishedThreads = Interlocked.Read(ref mCompletedUploadedSize);

            lock (mSyncLock)
            {
                foreach (UploaderInfo uploaderInfo in mIndexedUploaderInfo.Values)
                    uploadedSizeFromFinishedThreads += uploaderInfo.GetUploadedSize();
            }

            return uploadedSizeFromFinishedThreads;
        }

        CurrentUploadBlock IDataUploader.GetCurrentUploadBlock()
        {
            if (mbIsParallelUpload)
            {
                // In parallel mode we don't know whether the block is going to be fully
                // uploaded or partialy uploaded, so we just return the unfinished
                // blocks.
                CurrentUploadBlock currentUploadBlock = new CurrentUploadBlock();

                lock (mSyncLock)
                {
                    // This is the number of workers currently holding an unfinished block.
                    currentUploadBlock.SetMultiThreadUploadInfo(mIndexedUploaderInfo.Count);
                }

                return currentUploadBlock;
            }

            lock (mSyncLock)
            {
                // BlockSize 0 means no block has been started yet, so nothing is reported as
                // uploaded.
                if (mCurrentUploadBlock.BlockSize == 0)
                {
                    mCurrentUploadBlock.UploadedSize = 0;
                    return mCurrentUploadBlock;
                }

                UploaderInfo uploaderInfo;

                // In single-worker mode, the only worker has index 0. If its entry is absent, the
                // block has already been sent, so the full block size is reported.
                if (mIndexedUploaderInfo.TryGetValue(0, out uploaderInfo))
                    mCurrentUploadBlock.UploadedSize = (int)uploaderInfo.GetUploadedSize();
                else
                    mCurrentUploadBlock.UploadedSize = mCurrentUploadBlock.BlockSize;

                return mCurrentUploadBlock;
            }
        }

        void IDataUploader.WaitForFinish()
        {
            mUploaderThreadsBarrier.WaitForThreadsFinish();
        }

        void UploadDataThread(object state)
        {
            int uploaderThread = (int)state;

            // Pool threads may lack the caller's call context. It is installed here so server
            // calls run under it, and it is cleaned in the finally block.
            if (!CmCallContext.Current.IsInitialized())
                CmCallContext.Current.Set(mCurrentCallContext);

            // One handler is fetched per worker and reused for every block the worker sends.
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);

            List<UploadFragment> block = null;

            try
            {
                // The loop ends when DequeueBlock returns null. Each block is limited by
                // BaseServices.MAX_FRAGMET_SIZE.
                while ((block = mCompressedFragments.DequeueBlock(
                    BaseServices.MAX_FRAGMET_SIZE)) != null)
                {
                    // This block will not be sent, so its buffers go back to the pool. Disabling
                    // the queue also lets the other workers stop.
                    if (mProgress.IsCancelled())
                    {
                        ReturnBuffers(block);

                        mCompressedFragments.Disable();

                        break;
                    }

                    int iStartTime = Environment.TickCount;

                    UploadData(block, uploaderThread, itemHandler);

                    StatTimer.UpdateTimer(
                        StatTimer.KnownTimers.timerSetRevisionData,
                        iStartTime);
                }
            }
            catch (Exception ex)
            {
                // This returns the buffers of the block held when the failure happened. Recording
                // the error disables every pipeline queue.
                ReturnBuffers(block);

                FileUploaderLogger.Log.ErrorFormat(
                    "Error uploading data: {0}{1}{2}", ex.Message, Environment.StackTrace, ex.StackTrace);

                mProgress.SetError(ex);
            }
            finally
            {
                // This runs on every exit path, so the barrier count always reaches the number of
                // workers.
                mUploaderThreadsBarrier.AddFinishedThread();

                CmCallContext.Current.Clean();
            }
        }

        static void ReturnBuffers(List<UploadFragment> block)
        {
            if (block == null)
                return;

            foreach (UploadFragment fragment in block)
            {
                FlexibleBufferPool.Shared.ReturnBuffer(fragment.DataInfo.Data);

                fragment.DataInfo.Data = null;
            }
        }

        /// <summary>
        /// Builds three parallel arrays in which index i describes fragment i, sends them in one
        /// SetObjectsData call, and keeps the progress entries current around that call.
        /// </summary>
        void UploadData(
            List<UploadFragment> chunk,
            int workIndex,
            IItemHandler itemHandler)
        {
            if (chunk.Count == 0)
                return;

            long[] revNumbers = new long[chunk.Count];
            BaseObjectDataInfo[] fileCollection = new BaseObjectDataInfo[chunk.Count];
            UInt64[] segmentsTable = new UInt64[chunk.Count];

            // bytesToSendChunk sums the uncompressed sizes for the finished total. bytesToSend
            // sums the bytes actually sent, which the live counter measures.
            long bytesToSendChunk = 0;
            int bytesToSend = 0;
            // Check if evrything is from the same revision
            // i.e. the revision is split into more than one
            // upload block
            bool bHasRevisionAllParts = true;

            for (int i = 0; i < chunk.Count; i++)
            {
                UploadFragment fragment = chunk[i];
                revNumbers[i] = fragment.NewRevId;
                fileCollection[i] = fragment.DataInfo;
                segmentsTable[i] = fragment.Segment;

                bytesToSend += fragment.DataInfo.Length;
                bytesToSendChunk += fragment.UncompressedSize;

                FileUploaderLogger.Log.DebugFormat(
                    "SetObjectsData: objId:{0}, segment:{1}, bLast: {2}",
                    fragment.NewRevId, fragment.Segment,
                    fragment.DataInfo.bLastSegment);

                // Parallel mode never reports a current block, so the single-revision check is
                // skipped there.
                if (mbIsParallelUpload)
                    continue;

                // The revisions [7, 7, 7] keep the flag true, so the block is reported as one
                // file's parts. The revisions [7, 8] clear it.
                if (i > 0)
                {
                    if (revNumbers[i] != revNumbers[i - 1])
                        bHasRevisionAllParts = false;
                }
            }

            lock (mSyncLock)
            {
                // Using this mutex to block the processing until the
                // mIndexedUploaderInfo is properly built with the new
                // workIndex data and the mCurrentUploadBlock is properly
                // modified. Otherwise we get a race condition while prog
                // bar gets and effectively uploaded size. A controlled
                // cancel could try to call GetUploadedBytes and catch the
                // window in which the new uploader info has been added but
                // no upload block has been restored.
                if (!mbIsParallelUpload)
                {
                    SetCurrentBlock(chunk.Count, bytesToSend, bHasRevisionAllParts ? chunk[0] : null);
                }

                // The entry is registered before sending so readers can see live progress. Its
                // snapshot of sent bytes is taken now.
                mIndexedUploaderInfo[workIndex] = new UploaderInfo(itemHandler, bytesToSend);
            }

            if (CmCallContext.Current.Get() == null)
                CmCallContext.Current.Set(mCurrentCallContext);

            itemHandler.SetObjectsData(mRepInfo.Id,
                new LongArray(revNumbers),
                fileCollection,
                new ULongArray(segmentsTable));

            // Buffers return to the pool only after the send succeeds. If the send throws, the
            // caller's catch block returns them.
            ReturnBuffers(chunk);

            FileUploaderLogger.Log.DebugFormat("SetObjectsData call finished: {0} count", revNumbers.Length);

            lock (mSyncLock)
            {
                mIndexedUploaderInfo.Remove(workIndex);
            }

            // Finished blocks add their uncompressed size, unlike the live counters, which measure
            // bytes sent.
            Interlocked.Add(ref mCompletedUploadedSize, bytesToSendChunk);
        }

        /// <summary>
        /// Runs under mSyncLock. Each block increases BlockNumber. A block holding parts of a
        /// single revision is reported as one file with its path and total size. Otherwise
        /// FileCount is the fragment count and the path is empty.
        /// </summary>
        void SetCurrentBlock(
            int numFiles,
            int bytesToSend,
            UploadFragment bigFileFragment)
        {
            mCurrentUploadBlock.BlockSize = bytesToSend;
            mCurrentUploadBlock.BlockNumber++;

            if (bigFileFragment == null)
            {
                mCurrentUploadBlock.FileCount = numFiles;
                mCurrentUploadBlock.Path = string.Empty;
                mCurrentUploadBlock.FileSize = 0;

                return;
            }

            mCurrentUploadBlock.FileCount = 1;
            mCurrentUploadBlock.FileSize = bigFileFragment.TotalFileSize;
            mCurrentUploadBlock.Path = bigFileFragment.Path;
        }

        readonly RepositoryInfo mRepInfo;
        readonly FragmentQueue mCompressedFragments;
        readonly FileUploadProgress mProgress;
        readonly RunningThreadsBarrier mUploaderThreadsBarrier;
        readonly CmCallContext mCurrentCallContext;
        readonly bool mbIsParallelUpload;

        /// <summary>
        /// Workers add to this with Interlocked outside the lock, and readers use Interlocked.Read.
        /// </summary>
        long mCompletedUploadedSize = 0;

        object mSyncLock = new object();
        /// <summary>
        /// There is one entry per worker that has a block in flight, keyed by worker index and
        /// removed once the send returns.
        /// </summary>
        Dictionary<int, UploaderInfo> mIndexedUploaderInfo = new Dictionary<int, UploaderInfo>();

        CurrentUploadBlock mCurrentUploadBlock = new CurrentUploadBlock();
    }
}
