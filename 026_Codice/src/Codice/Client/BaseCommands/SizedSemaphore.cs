/*
 * Caps the total size that callers may hold at once. Enter blocks until the requested size fits
 * under the maximum and adds it, and Release subtracts it and wakes one waiter. Disable makes any
 * request that does not fit return false instead of waiting, and it makes Release do nothing.
 * Reset zeroes the total and re-enables waiting. One monitor lock guards all of this state.
 */
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    internal class SizedSemaphore
    {
        internal SizedSemaphore(string name, long maxSize)
        {
            mName = name;
            mCurrentSize = 0;
            mMaxSize = maxSize;
        }

        internal long GetCurrentSize()
        {
            lock (mLock)
            {
                return mCurrentSize;
            }
        }

        /// <summary>
        /// Returns true once size has been added to the total. Returns false only if the semaphore
        /// is disabled while the request does not fit.
        /// </summary>
        internal bool Enter(long size)
        {
            bool bIsWaiting = false;
            long waitCurrentSize = 0;
            int startMs = System.Environment.TickCount;

            System.Threading.Monitor.Enter(mLock);

            try
            {
                // The condition is checked again after every wake-up. For example, with max 100
                // and current 80, a request of 30 gives 110 and waits. After a Release(20) the
                // total is 60, and 90 fits. A single request larger than mMaxSize can never fit,
                // so only Disable ends its wait.
                while (mCurrentSize + size > mMaxSize)
                {
                    // The check sits inside the loop, so a disabled semaphore still admits any
                    // request that fits.
                    if (mbIsDisabled)
                        return false;

                    System.Threading.Monitor.Wait(mLock);

                    // This records that a wait happened and the total seen on the last wake-up,
                    // for the debug log only.
                    bIsWaiting = true;
                    waitCurrentSize = mCurrentSize;
                }

                mCurrentSize += size;
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }

            // Logging happens after the lock is released, and only when the caller actually
            // waited.
            if (!bIsWaiting)
                return true;

            mLog.DebugFormat(
                "{0} - Waiting {1} ms to enqueue {2} bytes ({3})",
                mName, System.Environment.TickCount - startMs, size, waitCurrentSize);

            return true;
        }

        internal void Release(long size)
        {
            System.Threading.Monitor.Enter(mLock);

            try
            {
                // While disabled the total is not reduced. It stays as it is until Reset sets it
                // to zero.
                if (mbIsDisabled)
                    return;

                mCurrentSize -= size;
                System.Threading.Monitor.Pulse(mLock);
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }
        }

        internal void Disable()
        {
            System.Threading.Monitor.Enter(mLock);

            try
            {
                mbIsDisabled = true;
                // Every waiter must wake up to see the flag, so PulseAll is used here instead of
                // Pulse.
                System.Threading.Monitor.PulseAll(mLock);
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }
        }

        internal void Reset()
        {
            System.Threading.Monitor.Enter(mLock);

            try
            {
                mCurrentSize = 0;
                mbIsDisabled = false;
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }
        }

        long mCurrentSize;
        readonly long mMaxSize;
        readonly string mName;
        bool mbIsDisabled = false;

        readonly object mLock = new object();

        /// <summary>
        /// The logger is shared by all instances under the FragmentQueue name, and each message is
        /// tagged with mName.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("FragmentQueue");
    }
}
