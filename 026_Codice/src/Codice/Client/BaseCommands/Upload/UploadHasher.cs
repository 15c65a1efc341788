/*
 * Runs a single thread-pool worker between the readers and the upload stage: it takes fragments
 * from the read queue, feeds their data to the file's HashProvider and passes each fragment on to
 * the hashed queue. Segments before the last are accumulated with ComputeBytes, and the last one
 * finishes the hash, which is recorded in UploadedFilesHashes under the fragment's revision id.
 * Fragments with no HashProvider are forwarded unchanged and their file is given an empty hash.
 * Build starts the worker, and WaitForThreadsFinish blocks until it exits on a null dequeue,
 * cancellation or error.
 */
using System;

namespace Codice.Client.BaseCommands.Upload
{
    internal class UploadHasher
    {
        private UploadedFilesHashes mUploadedFilesHashes;
        private FragmentQueue mReadFragments;
        private FragmentQueue mHashedFragments;
        private RunningThreadsBarrier mHashersBarrier;
        private FileUploadProgress mProgress;

        UploadHasher(
            UploadedFilesHashes uploadedFilesHashes,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments,
            FileUploadProgress progress)
        {
            // One, because Build queues exactly one worker; having a single worker also keeps each
            // file's segments hashed in queue order.
            mHashersBarrier = new RunningThreadsBarrier(1);

            mUploadedFilesHashes = uploadedFilesHashes;
            mReadFragments = readFragments;
            mHashedFragments = hashedFragments;
            mProgress = progress;
        }

        internal static UploadHasher Build(
            UploadedFilesHashes uploadedFilesHashes,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments,
            FileUploadProgress progress)
        {
            UploadHasher result = new UploadHasher(
                            uploadedFilesHashes, readFragments, hashedFragments,
                            progress);

            System.Threading.ThreadPool.QueueUserWorkItem(
                                        new System.Threading.WaitCallback(
                                            result.FileHasherThread));
            return result;
        }

        internal void WaitForThreadsFinish()
        {
            mHashersBarrier.WaitForThreadsFinish();
        }

        void FileHasherThread(object state)
        {
            UploadFragment fragment = null;

            try
            {
                while ((fragment = mReadFragments.Dequeue()) != null)
                {
                    // A cancelled fragment is not forwarded, so its buffer is returned to the pool
                    // here.
                    if (mProgress.IsCancelled())
                    {
                        if (fragment != null)
                            Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(fragment.DataInfo.Data);
                        break;
                    }

                    int tick = Environment.TickCount;

                    // Readers only send unhashed fragments here as segment 0, so an empty hash is
                    // recorded once for each unhashed file.
                    if (fragment.HashProvider == null)
                    {
                        mHashedFragments.Enqueue(fragment);
                        mUploadedFilesHashes.AddHashForFile(fragment.NewRevId, string.Empty);
                        continue;
                    }

                    // The final segment's data goes into GetHashCode, which yields the complete
                    // hash string for the file.
                    if (fragment.DataInfo.bLastSegment)
                    {
                        string strHashCode =
                            fragment.HashProvider.GetHashCode(
                                fragment.DataInfo.Data,
                                fragment.DataInfo.Length);

                        mUploadedFilesHashes.AddHashForFile(fragment.NewRevId, strHashCode);
                    }
                    else
                    {
                        fragment.HashProvider.ComputeBytes(
                            fragment.DataInfo.Data,
                            fragment.DataInfo.Length);
                    }

                    // The fragment leaves the hasher without a provider.
                    fragment.HashProvider = null;

                    StatTimer.UpdateTimer(StatTimer.KnownTimers.timerCalcHash, tick);

                    mHashedFragments.Enqueue(fragment);
                }
            }
            catch (Exception ex)
            {
                // The fragment being processed when the failure happened is not forwarded, so its
                // buffer is freed here before the error is logged and stored in progress.
                if (fragment != null)
                {
                    Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(fragment.DataInfo.Data);
                    fragment.DataInfo.Data = null;
                }

                FileUploaderLogger.Log.ErrorFormat("Error hashing segments: {0}. {1}", ex.Message, ex.StackTrace);
                mProgress.SetError(ex);
            }
            finally
            {
                // Always signalled, so WaitForThreadsFinish returns even after an error.
                mHashersBarrier.AddFinishedThread();
                CM.Common.CmCallContext.Current.Clean();
            }
        }
    }
}
