/*
 * Cancellation flag shared between threads: Cancel sets it and nothing clears it, and IsCancelled
 * reads it under the same lock.
 */
namespace Codice.Utils
{
    public class CancelToken
    {
        public bool IsCancelled()
        {
            lock (mSyncLock)
            {
                return mIsCancelled;
            }
        }

        public void Cancel()
        {
            lock (mSyncLock)
            {
                mIsCancelled = true;
            }
        }

        object mSyncLock = new object();
        bool mIsCancelled = false;
    }
}
