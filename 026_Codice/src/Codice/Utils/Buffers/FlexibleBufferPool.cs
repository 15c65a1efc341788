/*
 * Routes buffer requests to a set of SizeBufferPool instances keyed by power-of-two sizes, from a
 * minimum size up to a maximum size, rounding each request up to the next power of two. BuildPool
 * creates one SizeBufferPool per size, with its wait time and its buffers-before-wait taken from
 * size-keyed config dictionaries. TakeBuffer and ReturnBuffer find the matching pool; oversize
 * requests, or sizes that have no pool, get a plain new array, which ReturnBuffer accepts only if
 * a pool of exactly that length exists. A process-wide instance is set through InitShared and read
 * through Shared, which falls back to an empty pool when none was set. The dictionary is guarded
 * by mSyncLock because TryIncrementMaxBufferSize can add pools while other threads look them up.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Utils;

using Codice.LogWrapper;

namespace Codice.Utils.Buffers
{
    public class FlexibleBufferPool
    {
        /// <summary>
        /// Private; instances come from BuildPool or from the empty fallback in Shared. numPools
        /// only presizes the dictionary.
        /// </summary>
        FlexibleBufferPool(
            int minBufferSize,
            int maxBufferSize,
            int numPools)
        {
            mMinBufferSize = minBufferSize;
            mMaxBufferSize = maxBufferSize;
            mPoolsBySize = new Dictionary<int, SizeBufferPool>(numPools);
        }

        public static FlexibleBufferPool Shared { get {

            if (mShared == null)
            {
                mLog.Warn("There was no initialized buffer pool - You're working without any buffer pool");
                // With minimum and maximum at 0 and no pools, every TakeBuffer call allocates a
                // fresh array and every ReturnBuffer call discards its array.
                mShared = new FlexibleBufferPool(0, 0, 0);
            }

            return mShared;
        }}

        public int MaxBufferSize { get { return mMaxBufferSize; } }

        public static void InitShared(FlexibleBufferPool bufferPool)
        {
            mShared = bufferPool;

            mLog.Info("Initialized shared buffer pool.");
            foreach (string line in bufferPool.GetConfig())
                mLog.Info(line);
        }

        /// <summary>
        /// Example: a minimum of 1000 and a maximum of 5000 round to 1024 and 8192, so numPools =
        /// 13 - 10 + 1 = 4, for sizes 1024, 2048, 4096 and 8192. A minimum below 8 becomes 8, and a
        /// maximum below the minimum becomes the minimum.
        /// </summary>
        public static FlexibleBufferPool BuildPool(
            int minBufferSize,
            int maxBufferSize,
            Dictionary<int, int> numBuffersBeforeWaitBySize,
            Dictionary<int, int> waitTimeBySize)
        {
            minBufferSize = minBufferSize < MIN_BUFFER_SIZE
                ? MIN_BUFFER_SIZE
                : GetBufferSize(minBufferSize);

            maxBufferSize = maxBufferSize < minBufferSize
                ? minBufferSize
                : GetBufferSize(maxBufferSize);

            int numPools = (int)(Math.Log(maxBufferSize, 2) - Math.Log(minBufferSize, 2)) + 1;

            // The values are already powers of two here, so GetBufferSize leaves them unchanged.
            FlexibleBufferPool pool = new FlexibleBufferPool(
                GetBufferSize(minBufferSize), GetBufferSize(maxBufferSize), numPools);

            int bufferSize = minBufferSize;

            for (int i = 0; i < numPools; i++)
            {
                // Each setting falls back to the nearest smaller configured size, or to -1 when
                // none matches.
                int waitTimeToCreateANewBuffer = GetConfigValueForSize(bufferSize, waitTimeBySize);
                int minBuffersBeforeWait = GetConfigValueForSize(bufferSize, numBuffersBeforeWaitBySize);

                SizeBufferPool sizeBufferPool = new SizeBufferPool(
                    bufferSize,
                    waitTimeToCreateANewBuffer,
                    minBuffersBeforeWait);

                pool.mPoolsBySize.Add(bufferSize, sizeBufferPool);
                bufferSize *= 2;
            }

            return pool;
        }

        public byte[] TakeBufferUsingConfiguredWaitTime(int size)
        {
            return TakeBuffer(size, USE_CONFIGURED_WAIT_TIME);
        }

        /// <summary>
        /// The returned array can be longer than size, because it is rounded up to the pool's size.
        /// For example, with a minimum of 1024, a request for 100 gets 1024 and a request for 1500
        /// gets 2048. Any waitTime below -1, such as the -2 sentinel, is replaced by the pool's
        /// configured wait time; -1 and higher values are passed through as given.
        /// </summary>
        public byte[] TakeBuffer(int size, int waitTime)
        {
            if (size > mMaxBufferSize)
            {
                mLog.InfoFormat(
                    "Required buffer size {0} is too big to use the pool (max pool size {1})",
                    size, mMaxBufferSize);
                return new byte[size];
            }

            int bufferSize = size <= mMinBufferSize ? mMinBufferSize : GetBufferSize(size);

            SizeBufferPool pool;
            if (!TryGetPool(bufferSize, out pool))
            {
                mLog.InfoFormat("Pool for size {0} is not found.", size);
                return new byte[size];
            }

            if (waitTime < -1)
                waitTime = pool.WaitTimeToCreateANewBuffer;

            return pool.GetBuffer(waitTime);
        }

        public void ReturnBuffer(byte[] buffer)
        {
            // The lookup uses the exact array length, so only arrays whose length equals a pool
            // size are taken back; any other array is dropped.
            if (buffer == null || buffer.Length > mMaxBufferSize)
                return;

            SizeBufferPool pool;
            if (!TryGetPool(buffer.Length, out pool))
                return;

            pool.ReturnBuffer(buffer);
        }

        /// <summary>
        /// Mirrors the rounding in TakeBuffer, so the result is the array length that TakeBuffer
        /// would request from a pool, or -1 when the size exceeds the pool maximum.
        /// </summary>
        public int CalculateBufferSizeForSize(int size)
        {
            if (size > mMaxBufferSize)
                return -1;

            return size <= mMinBufferSize ? mMinBufferSize : GetBufferSize(size);
        }

        /// <summary>
        /// Returns a snapshot copy, taken under the lock, so callers can iterate while pools are
        /// being added.
        /// </summary>
        public List<SizeBufferPool> GetSizeBufferPoolsForTesting()
        {
            lock (mSyncLock)
            {
                return new List<SizeBufferPool>(mPoolsBySize.Values);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no pool has exactly that size.
        /// </summary>
        public SizeBufferPool GetSizeBufferPoolForTesting(int size)
        {
            lock (mSyncLock)
            {
                return mPoolsBySize[size];
            }
        }

        public List<string> GetConfig()
        {
            List<SizeBufferPool> pools = null;
            lock (mSyncLock)
            {
                pools = new List<SizeBufferPool>(mPoolsBySize.Values);
            }

            // The sort runs on the snapshot outside the lock, in ascending size order.
            pools.Sort(SizeBufferPoolSizeSorter.Default);

            List<string> lines = new List<string>(pools.Count + 5);
            lines.Add("BUFFER POOL CONFIG");
            lines.Add("Min buffer size: " + SizeConverter.ConvertToSizeString(mMinBufferSize));
            lines.Add("Max buffer size: " + SizeConverter.ConvertToSizeString(mMaxBufferSize));
            lines.Add(string.Format("{0,-20} {1,-28} {2,-28}",
                "Buffer size", "Num buffers before wait", "wait time"));
            lines.Add(string.Format("{0,20} {1,28} {2,28}",
                new string('=', 20), new string('=', 28), new string('=', 28)));

            foreach (SizeBufferPool pool in pools)
            {
                lines.Add(string.Format("{0,-20} {1,28} {2,28}",
                    SizeConverter.ConvertToSizeString(pool.Size),
                    pool.MinBuffersBeforeWait,
                    pool.WaitTimeToCreateANewBuffer));
            }

            return lines;
        }

        public List<string> GetStats()
        {
            List<SizeBufferPool> pools = null;
            lock (mSyncLock)
            {
                pools = new List<SizeBufferPool>(mPoolsBySize.Values);
            }

            pools.Sort(SizeBufferPoolSizeSorter.Default);

            List<string> lines = new List<string>(pools.Count + 4);
            lines.Add("BUFFER POOL USAGE");

            lines.Add(string.Format("{0,-20} {1,-28} {2,-28} {3,-20}",
                "Buffer size", "Num available buffers", "Num created buffers", "Memory used"));
            lines.Add(string.Format("{0,20} {1,28} {2,28} {3,20}",
                new string('=', 20), new string('=', 28), new string('=', 28), new string('=', 20)));

            int totalNumCreatedBuffers = 0;
            int totalNumAvailableBuffers = 0;
            long totalMemoryUsed = 0;

            foreach (SizeBufferPool pool in pools)
            {
                SizeBufferPool.StatusInfo statusInfo = pool.GetStatusInfo();

                // Computed as a long because size times count can pass the int range; 1 MB times
                // 4096 buffers is 4 GB.
                long sizeBuffer = (long)pool.Size * statusInfo.NumCreatedBuffers;
                lines.Add(string.Format("{0,-20} {1,28} {2,28} {3,20}",
                    SizeConverter.ConvertToSizeString(pool.Size),
                    statusInfo.NumAvailableBuffers,
                    statusInfo.NumCreatedBuffers,
                    SizeConverter.ConvertToSizeString(sizeBuffer)));

                totalNumCreatedBuffers += statusInfo.NumCreatedBuffers;
                totalNumAvailableBuffers += statusInfo.NumAvailableBuffers;
                totalMemoryUsed += sizeBuffer;
            }

            lines.Add(string.Format("{0,-20} {1,28} {2,28} {3,20}",
                "Total", totalNumAvailableBuffers, totalNumCreatedBuffers,
                SizeConverter.ConvertToSizeString(totalMemoryUsed)));

            return lines;
        }

        /// <summary>
        /// The request is rounded up to a power of two. For example, with a maximum of 8192, a
        /// request for 20000 becomes 32768 and adds pools of 16384 and 32768, which copy the
        /// settings of the current largest pool. Returns false if the request is not larger than
        /// the current maximum, or if the current maximum has no pool, as in the empty fallback.
        /// </summary>
        public bool TryIncrementMaxBufferSize(int maxBufferSize)
        {
            maxBufferSize = GetBufferSize(maxBufferSize);
            lock (mSyncLock)
            {
                if (maxBufferSize <= mMaxBufferSize)
                    return false;

                SizeBufferPool pool;
                if (!mPoolsBySize.TryGetValue(mMaxBufferSize, out pool))
                    return false;

                int newSize = mMaxBufferSize * 2;
                // The newSize > 0 test stops the loop if doubling overflows int.
                while (newSize > 0 && newSize <= maxBufferSize)
                {
                    if (!mPoolsBySize.ContainsKey(newSize))
                        mPoolsBySize.Add(newSize,
                            new SizeBufferPool(
                                newSize,
                                pool.WaitTimeToCreateANewBuffer,
                                pool.MinBuffersBeforeWait));

                    newSize *= 2;
                }

                // The maximum is raised only after the new pools exist, so a TakeBuffer call that
                // reads the new maximum without the lock still finds a pool.
                mMaxBufferSize = maxBufferSize;
            }

            return true;
        }

        /// <summary>
        /// size must be an exact pool key; it is not rounded here. The lookup is done under the
        /// lock, and the increment is done by the SizeBufferPool outside it.
        /// </summary>
        public bool TryIncrementNumBuffersBeforeWait(int size, int numBuffersBeforeWait)
        {
            SizeBufferPool pool;
            lock (mSyncLock)
            {
                if (!mPoolsBySize.TryGetValue(size, out pool))
                    return false;
            }

            return pool.TryIncrementMinBuffersBeforeWait(numBuffersBeforeWait);
        }

        public void FillBuffersWithZerosForTesting()
        {
            lock (mSyncLock)
            {
                foreach (SizeBufferPool pool in mPoolsBySize.Values)
                {
                    pool.FillBuffersWithZerosForTesting();
                }
            }
        }

        bool TryGetPool(int size, out SizeBufferPool pool)
        {
            lock (mSyncLock)
            {
                return mPoolsBySize.TryGetValue(size, out pool);
            }
        }

        /// <summary>
        /// Walks down by halving until a key matches. For example, with only the key 1024, a size
        /// of 4096 tries 4096 and 2048, then returns the value for 1024, while a size of 512 halves
        /// down to 0 and returns -1. A null or empty dictionary also gives -1.
        /// </summary>
        static int GetConfigValueForSize(
            int size,
            Dictionary<int, int> valuesBySize)
        {
            if (valuesBySize == null || valuesBySize.Count == 0)
                return -1;

            int value = -1;
            while (!valuesBySize.TryGetValue(size, out value))
            {
                if (size <= 0)
                    return -1;

                size = size / 2;
            }
            return value;
        }

        /// <summary>
        /// Rounds up to the next power of two by copying the highest set bit into every lower bit.
        /// For 1000: 999 becomes 1023, and adding 1 gives 1024. An exact power such as 1024 stays
        /// 1024, and 0 gives 0. Results are positive only for sizes from 1 to 2^30.
        /// </summary>
        static int GetBufferSize(int size)
        {
            size--;
            size = size | (size >> 1);
            size = size | (size >> 2);
            size = size | (size >> 4);
            size = size | (size >> 8);
            size = size | (size >> 16);
            return size + 1;
        }

        const int MIN_BUFFER_SIZE = 8;
        /// <summary>
        /// A sentinel below -1, so it is distinct from any wait time that a caller passes to
        /// TakeBuffer directly.
        /// </summary>
        const int USE_CONFIGURED_WAIT_TIME = -2;

        object mSyncLock = new object();

        Dictionary<int, SizeBufferPool> mPoolsBySize;

        readonly int mMinBufferSize;
        /// <summary>
        /// Volatile because TakeBuffer, ReturnBuffer and CalculateBufferSizeForSize read it without
        /// the lock, while TryIncrementMaxBufferSize changes it under the lock.
        /// </summary>
        volatile int mMaxBufferSize;

        static volatile FlexibleBufferPool mShared;
        static ILog mLog = LogManager.GetLogger("BufferPool");
    }
}
