/*
 * Holds a cancellation flag that Cancel sets and IsCancelled polls, both under the same lock so
 * threads see a consistent value.
 */
namespace Codice.Client.BaseCommands
{
    internal class CheckinCancellableOperation : ICancellableOperation
    {
        internal CheckinCancellableOperation()
        {
        }

        public bool IsCancelled()
        {
            lock (mLock)
            {
                return mbCancelled;
            }
        }

        public void Cancel()
        {
            lock (mLock)
            {
                mbCancelled = true;
            }
        }

        /// <summary>
        /// Once set to true, it stays true for this instance.
        /// </summary>
        bool mbCancelled = false;
        object mLock = new object();
    }
}
