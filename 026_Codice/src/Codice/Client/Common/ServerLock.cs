/*
 * Hands out one lock object per server address, created on first request and kept for the life of
 * the instance, so callers can serialize work per server. Addresses that differ only in case share
 * a lock.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Common
{
    public class ServerLock
    {
        public object Get(string address)
        {
            object server_lock;

            lock (mServerLocks)
            {
                // A null address makes the dictionary throw ArgumentNullException.
                if (!mServerLocks.TryGetValue(address, out server_lock))
                {
                    server_lock = new object();
                    mServerLocks[address] = server_lock;
                }

                return server_lock;
            }
        }

        readonly Dictionary<string, object> mServerLocks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }
}
