/*
 * Keeps a set of server names recorded as encrypted, compared case-insensitively so "Host:8087"
 * and "host:8087" are one entry, with every read and write taken under the same lock.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Common.Cloaked
{
    internal class EncryptedServerCache
    {
        internal bool IsEncryptedServer(string server)
        {
            lock (mSyncLock)
            {
                return mCache.Contains(server);
            }
        }

        internal void SetEncryptedServer(string server)
        {
            lock (mSyncLock)
            {
                mCache.Add(server);
            }
        }

        object mSyncLock = new object();

        HashSet<string> mCache = new HashSet<string>(
            System.StringComparer.OrdinalIgnoreCase);
    }
}
