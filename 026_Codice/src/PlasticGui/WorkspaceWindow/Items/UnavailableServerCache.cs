/*
 * Keeps the names of servers marked unavailable, keyed by each RepositorySpec's Server, so all
 * repositories on one server share one entry. Each read or write of the list happens under mLock.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class UnavailableServerCache
    {
        public bool IsUnavailable(RepositorySpec repSpec)
        {
            return TryGetUnavailableServer(repSpec);
        }

        public void Add(RepositorySpec repSpec)
        {
            if (TryGetUnavailableServer(repSpec))
                return;

            lock (mLock)
            {
                mUnavailableServers.Add(repSpec.Server);
            }
        }

        /// <summary>
        /// After clearing, every server counts as available again until Add is called for it.
        /// </summary>
        public void ClearCache()
        {
            lock (mLock)
            {
                mUnavailableServers.Clear();
            }
        }

        bool TryGetUnavailableServer(RepositorySpec repSpec)
        {
            lock (mLock)
            {
                return mUnavailableServers.Contains(repSpec.Server);
            }
        }

        List<string> mUnavailableServers = new List<string>();
        object mLock = new object();
    }
}
