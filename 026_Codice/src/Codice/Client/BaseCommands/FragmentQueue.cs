using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Hands upload fragments from one stage to the next. Enqueue waits while the queued data is
    /// over the size limit; Dequeue waits for a fragment and returns null once the queue is
    /// finished and drained, or disabled.
    /// </summary>
    class FragmentQueue
    {
        internal FragmentQueue(string name, long maxSize)
        {
            mSemaphore = new SizedSemaphore(name, maxSize);
        }

        internal void Enqueue(UploadFragment fragment)
        {
            if (!mSemaphore.Enter(GetSize(fragment)))
                return;

            lock (mSyncLock)
            {
                // Fragments enqueued after Disable are dropped.
                if (mbIsDisabled)
                    return;

                mQueue.Enqueue(fragment);
                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        internal UploadFragment Dequeue()
        {
            UploadFragment result;

            lock (mSyncLock)
            {
                if (!WaitForFragments())
                    return null;

                result = mQueue.Dequeue();
            }

            mSemaphore.Release(GetSize(result));
            return result;
        }

        /// <summary>
        /// Takes queued fragments up to maxSize bytes, at least one; waits for the first as
        /// Dequeue does.
        /// </summary>
        internal List<UploadFragment> DequeueBlock(long maxSize)
        {
            List<UploadFragment> result = new List<UploadFragment>();
            long size = 0;

            lock (mSyncLock)
            {
                if (!WaitForFragments())
                    return null;

                while (mQueue.Count > 0)
                {
                    long fragmentSize = GetSize(mQueue.Peek());

                    if (result.Count > 0 && size + fragmentSize > maxSize)
                        break;

                    result.Add(mQueue.Dequeue());
                    size += fragmentSize;
                }
            }

            mSemaphore.Release(size);
            return result;
        }

        internal void Disable()
        {
            lock (mSyncLock)
            {
                mbIsDisabled = true;
                mQueue.Clear();
                System.Threading.Monitor.PulseAll(mSyncLock);
            }

            mSemaphore.Disable();
        }

        internal void SetFinished()
        {
            lock (mSyncLock)
            {
                mbIsFinished = true;
                System.Threading.Monitor.PulseAll(mSyncLock);
            }
        }

        bool WaitForFragments()
        {
            while (!mbIsDisabled)
            {
                if (mQueue.Count > 0)
                    return true;

                if (mbIsFinished)
                    return false;

                System.Threading.Monitor.Wait(mSyncLock);
            }

            return false;
        }

        static long GetSize(UploadFragment fragment)
        {
            if (fragment == null || fragment.DataInfo == null || fragment.DataInfo.Data == null)
                return 0;

            return fragment.DataInfo.Length;
        }

        readonly SizedSemaphore mSemaphore;
        readonly object mSyncLock = new object();
        bool mbIsDisabled = false;
        bool mbIsFinished = false;
        readonly Queue<UploadFragment> mQueue = new Queue<UploadFragment>();
    }
}
