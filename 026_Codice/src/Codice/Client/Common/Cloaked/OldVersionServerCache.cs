/*
 * Remembers per server, compared case-insensitively, that the server lacks the cloaked-tree
 * methods, with each entry expiring INVALID_TIME milliseconds after it is set. Setting an entry
 * again pushes its expiry forward.
 */
namespace Codice.Client.Common.Cloaked
{
    internal class OldVersionServerCache
    {
        internal bool IsOldVersionServer(string server)
        {
            lock (mSyncLock)
            {
                int validUntil;

                if (!mCache.TryGetValue(server, out validUntil))
                    return false;

                // Example: an entry set at tick 1000 stores 1801000. A lookup at tick 1800999
                // returns true; at 1801000 the entry is removed and false is returned, so the
                // server is tried again.
                if (validUntil > System.Environment.TickCount)
                    return true;

                mCache.Remove(server);

                return false;
            }
        }

        internal void SetOldVersionServer(string server)
        {
            lock (mSyncLock)
            {
                mCache[server] = System.Environment.TickCount + INVALID_TIME;
            }
        }

        const int INVALID_TIME = 1800000; // 30 minutes

        object mSyncLock = new object();

        System.Collections.Generic.Dictionary<string, int> mCache =
            new System.Collections.Generic.Dictionary<string, int>(
                System.StringComparer.OrdinalIgnoreCase);
    }
}
