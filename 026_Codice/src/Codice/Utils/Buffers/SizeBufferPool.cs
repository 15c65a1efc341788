/*
 * Hands out and takes back byte arrays of one fixed size, all under one lock, and reuses returned
 * arrays before allocating new ones. Each returned array gets an eight-byte marker in its last
 * bytes, which GetBuffer clears on hand-out; this lets ReturnBuffer spot a buffer given back
 * twice. When the pool is empty, GetBuffer allocates freely until MinBuffersBeforeWait arrays
 * exist. After that it waits for a pulse from ReturnBuffer before allocating.
 */
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.Utils.Buffers
{
    public class SizeBufferPool
    {
        public const int DEFAULT_WAIT_TIME = 10;
        public const int DEFAULT_MIN_BUFFERS_BEFORE_WAIT = 1;
        public int Size { get { return mSize; } }
        public int MinBuffersBeforeWait { get { return mMinBuffersBeforeWait; } }
        public int WaitTimeToCreateANewBuffer { get { return mWaitTimeToCreateNewBuffer; } }

        /// <summary>
        /// Negative wait or minimum values fall back to the defaults. For example, (4096, -5, -1)
        /// gives a 10 ms wait time and a minimum of 1 buffer.
        /// </summary>
        public SizeBufferPool(int size, int waitTimeToCreateNewBuffer, int minBuffersBeforeWait)
        {
            mSize = size;

            mWaitTimeToCreateNewBuffer = waitTimeToCreateNewBuffer < 0 ?
                DEFAULT_WAIT_TIME : waitTimeToCreateNewBuffer;
            mMinBuffersBeforeWait = minBuffersBeforeWait < 0 ?
                DEFAULT_MIN_BUFFERS_BEFORE_WAIT : minBuffersBeforeWait;
        }

        public void ReturnBuffer(byte[] buffer)
        {
            lock (mSyncLock)
            {
                // A buffer is rejected only when it both carries the marker and sits in the queue.
                // Returning the same array twice with no GetBuffer in between logs an error and
                // leaves a single copy queued.
                if (IsAlreadyReturned(buffer) && mPool.Contains(buffer))
                {
                    mLog.ErrorFormat("Buffer size {0} is returned twice.", mSize);
                    return;
                }

                // Buffers must be at least eight bytes long, because the marker is written into
                // the last eight positions.
                MarkAsReturned(buffer);
                mPool.Enqueue(buffer);

                // Wakes one caller blocked in GetBuffer's Monitor.Wait.
                System.Threading.Monitor.Pulse(mSyncLock);
            }
        }

        public byte[] GetBuffer(int waitTime)
        {
            lock (mSyncLock)
            {
                if (mPool.Count > 0)
                    return CleanMark(mPool.Dequeue());

                // A waitTime of zero never blocks: with an empty pool it always allocates, even
                // past the minimum.
                if (mNumCreatedBuffers < mMinBuffersBeforeWait || waitTime == 0)
                {
                    mNumCreatedBuffers++;
                    return new byte[mSize];
                }

                // Wait releases the lock while blocked. With a minimum of 1 and one buffer already
                // out, a call with waitTime 10 waits up to 10 ms. It takes the buffer if one was
                // returned in that time, and otherwise allocates a second one.
                if (System.Threading.Monitor.Wait(mSyncLock, waitTime) && mPool.Count > 0)
                    return CleanMark(mPool.Dequeue());

                mNumCreatedBuffers++;
                return new byte[mSize];
            }
        }

        public StatusInfo GetStatusInfo()
        {
            lock (mSyncLock)
            {
                return new StatusInfo
                {
                    NumCreatedBuffers = mNumCreatedBuffers,
                    NumAvailableBuffers = mPool.Count
                };
            }
        }

        public struct StatusInfo
        {
            public int NumCreatedBuffers;
            public int NumAvailableBuffers;
        }

        public static void MarkAsReturnerForTesting(byte[] buffer)
        {
            MarkAsReturned(buffer);
        }

        /// <summary>
        /// Only raises the minimum; a smaller value returns false and leaves the minimum unchanged.
        /// </summary>
        public bool TryIncrementMinBuffersBeforeWait(int numBuffersBeforeWait)
        {
            if (numBuffersBeforeWait < mMinBuffersBeforeWait)
                return false;

            mMinBuffersBeforeWait = numBuffersBeforeWait;
            return true;
        }

        internal void FillBuffersWithZerosForTesting()
        {
            lock (mSyncLock)
            {
                foreach (byte[] buffer in mPool)
                    System.Array.Clear(buffer, 0, buffer.Length);
            }
        }

        static bool IsAlreadyReturned(byte[] buffer)
        {
            return buffer[buffer.Length - 1] == 0xFF &&
                   buffer[buffer.Length - 2] == 0xFA &&
                   buffer[buffer.Length - 3] == 0xC8 &&
                   buffer[buffer.Length - 4] == 0x96 &&
                   buffer[buffer.Length - 5] == 0x64 &&
                   buffer[buffer.Length - 6] == 0x32 &&
                   buffer[buffer.Length - 7] == 0x01 &&
                   buffer[buffer.Length - 8] == 0xFF;
        }

        static void MarkAsReturned(byte[] buffer)
        {
            buffer[buffer.Length - 1] = 0xFF;
            buffer[buffer.Length - 2] = 0xFA;
            buffer[buffer.Length - 3] = 0xC8;
            buffer[buffer.Length - 4] = 0x96;
            buffer[buffer.Length - 5] = 0x64;
            buffer[buffer.Length - 6] = 0x32;
            buffer[buffer.Length - 7] = 0x01;
            buffer[buffer.Length - 8] = 0xFF;
        }

        static byte[] CleanMark(byte[] buffer)
        {
            buffer[buffer.Length - 1] = 0x00;
            buffer[buffer.Length - 2] = 0x00;
            buffer[buffer.Length - 3] = 0x00;
            buffer[buffer.Length - 4] = 0x00;
            buffer[buffer.Length - 5] = 0x00;
            buffer[buffer.Length - 6] = 0x00;
            buffer[buffer.Length - 7] = 0x00;
            buffer[buffer.Length - 8] = 0x00;

            return buffer;
        }

        object mSyncLock = new object();
        int mNumCreatedBuffers;

        Queue<byte[]> mPool = new Queue<byte[]>();
        readonly int mSize;
        volatile int mMinBuffersBeforeWait;
        readonly int mWaitTimeToCreateNewBuffer;

        static readonly ILog mLog = LogManager.GetLogger("BufferPool");
    }
}
