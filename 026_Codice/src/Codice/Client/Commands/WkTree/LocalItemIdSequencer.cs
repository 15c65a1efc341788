/*
 * Hands out decreasing negative item ids atomically; starting at -10, the first id is -11.
 */
using System.Threading;

namespace Codice.Client.Commands.WkTree
{
    public class LocalItemIdSequencer
    {
        public long GeItemId()
        {
            return Interlocked.Decrement(ref mItemId);
        }

        public void Reset()
        {
            Interlocked.Exchange(ref mItemId, INITIAL_ITEM_ID);
        }

        /// <summary>
        /// Lowers the counter to usedItemId, retrying if another thread changed it between the read
        /// and the swap; a higher value is ignored, e.g. Initialize(-50) makes the next id -51.
        /// </summary>
        public void Initialize(long usedItemId)
        {
            long oldValue;

            do
            {
                oldValue = Interlocked.Read(ref mItemId);
                if (usedItemId > oldValue)
                    return;
            }
            while (Interlocked.CompareExchange(ref mItemId, usedItemId, oldValue) != oldValue);
        }

        long mItemId = INITIAL_ITEM_ID;

        const long INITIAL_ITEM_ID = -10L;
    }
}
