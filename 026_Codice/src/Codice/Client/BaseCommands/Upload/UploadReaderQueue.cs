/*
 * Blocking FIFO of files waiting to be read, shared by all reader workers and guarded by a single
 * monitor. Dequeue waits for an item and returns null once the queue is finished and drained, or
 * immediately after Disable, which also drops queued files and makes later Enqueue calls no-ops.
 * Reset clears the contents and both flags so the queue can be used again.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Upload
{
    class UploadReaderQueue
    {
        internal void Enqueue(UploadFileInfo file)
        {
            lock (mSyncLock)
            {
                if (mbIsDisabled)
                    return;

                mQueue.Enqueue(file);
                // Pulse wakes one waiting reader for each file added.
                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        internal UploadFileInfo Dequeue()
        {
            lock (mSyncLock)
            {
                while (!mbIsDisabled)
                {
                    if (mQueue.Count > 0)
                        return mQueue.Dequeue();

                    // Finished ends Dequeue only after the queue is empty, so files added before
                    // SetFinished are still handed out.
                    if (mbIsFinished)
                        return null;

                    System.Threading.Monitor.Wait(mSyncLock);
                }

                return null;
            }
        }

        internal void Disable()
        {
            lock (mSyncLock)
            {
                mbIsDisabled = true;
                mQueue.Clear();
                // PulseAll wakes every waiting reader so that each sees the disabled flag and
                // returns null.
                System.Threading.Monitor.PulseAll(mSyncLock);
            }
        }

        internal void SetFinished()
        {
            lock (mSyncLock)
            {
                mbIsFinished = true;
                System.Threading.Monitor.PulseAll(mSyncLock);
            }
        }

        internal void Reset()
        {
            lock (mSyncLock)
            {
                mQueue.Clear();
                mbIsDisabled = false;
                mbIsFinished = false;
            }
        }

        readonly object mSyncLock = new object();
        bool mbIsDisabled = false;
        bool mbIsFinished = false;
        readonly Queue<UploadFileInfo> mQueue = new Queue<UploadFileInfo>();
    }
}
