/*
 * Hands out local item ids as negative numbers counting down from -10, so the first id after a
 * reset is -11; Initialize only moves the counter down.
 */
namespace Codice.CM.WorkspaceServer
{
    public class LocalItemIdSequencer
    {
        const long INITIAL_ITEM_ID = -10L;

        public long GeItemId()
        {
            return --mItemId;
        }

        public void Reset()
        {
            mItemId = INITIAL_ITEM_ID;
        }

        internal void Initialize(long usedItemId)
        {
            if (usedItemId > mItemId)
                return;

            mItemId = usedItemId;
        }

        long mItemId = INITIAL_ITEM_ID;
    }
}
