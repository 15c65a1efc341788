/*
 * Shares the failure and cancellation state of one upload pipeline among its worker threads. It
 * also provides a barrier for waiting on a set of workers. FileUploadProgress keeps only the first
 * error. On an error, or when the external operation reports a cancel, it disables the
 * pending-files queue and the three fragment queues so that blocked stages stop.
 * RunningThreadsBarrier lets a thread wait until a fixed number of workers have reported that they
 * finished.
 */
using System;

using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.Upload
{
    internal class FileUploadProgress
    {
        internal FileUploadProgress(
            UploadReaderQueue pendingToReadFiles,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments,
            FragmentQueue compressedFragments,
            ICancellableOperation operationCancel)
        {
            mPendingToReadFiles = pendingToReadFiles;
            mReadFragments = readFragments;
            mHashedFragments = hashedFragments;
            mCompressedFragments = compressedFragments;
            mOperationCancel = operationCancel;
        }

        /// <summary>
        /// A recorded error also counts as a cancel. An external cancel is passed on by disabling
        /// every queue, and this is repeated on each call that sees it.
        /// </summary>
        internal bool IsCancelled()
        {
            lock (mErrorLock)
            {
                if (mError != null)
                    return true;
            }

            if (mOperationCancel == null)
                return false;

            if (!mOperationCancel.IsCancelled())
                return false;

            Cancel();
            return true;
        }

        internal bool HasFailed()
        {
            lock (mErrorLock)
            {
                return mError != null;
            }
        }

        internal Exception GetException()
        {
            lock (mErrorLock)
            {
                return mError;
            }
        }

        /// <summary>
        /// Only the first error is kept and later ones are dropped. The queues are disabled on
        /// every call all the same.
        /// </summary>
        internal void SetError(Exception ex)
        {
            lock (mErrorLock)
            {
                if (mError != null)
                    return;

                mError = ex;
            }

            // Not protected by the lock because we don't want to create a deadlock by locking
            // all the queues while someone else is stuck trying to lock the error because the
            // queue is locked by another operation

            Cancel();
        }

        /// <summary>
        /// This can run many times and from any thread. Each call just disables the four queues
        /// again.
        /// </summary>
        internal void Cancel()
        {
            mPendingToReadFiles.Disable();
            mReadFragments.Disable();
            mHashedFragments.Disable();
            mCompressedFragments.Disable();
        }

        /// <summary>
        /// Null means no failure has been recorded yet.
        /// </summary>
        Exception mError;

        readonly object mErrorLock = new object();
        readonly UploadReaderQueue mPendingToReadFiles;
        readonly FragmentQueue mReadFragments;
        readonly FragmentQueue mHashedFragments;
        readonly FragmentQueue mCompressedFragments;
        readonly ICancellableOperation mOperationCancel;
    }

    /// <summary>
    /// Counts finished workers so that one thread can block until the expected number have checked
    /// in.
    /// </summary>
    internal class RunningThreadsBarrier
    {
        internal RunningThreadsBarrier(int numThreads)
        {
            mNumThreads = numThreads;
        }

        /// <summary>
        /// Each worker must call this exactly once on every exit path, or WaitForThreadsFinish
        /// never returns.
        /// </summary>
        internal void AddFinishedThread()
        {
            lock (mSyncLock)
            {
                mFinishedThreads++;

                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        internal void WaitForThreadsFinish()
        {
            lock (mSyncLock)
            {
                // With numThreads of 0, the wait returns at once.
                while (mFinishedThreads < mNumThreads)
                    System.Threading.Monitor.Wait(mSyncLock);
            }
        }

        readonly int mNumThreads;

        int mFinishedThreads = 0;

        readonly object mSyncLock = new object();
    }
}
