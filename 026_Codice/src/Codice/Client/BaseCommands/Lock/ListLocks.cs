/*
 * Thin wrappers that fetch a server's lock handler from the shared connection and return its lock
 * list, either server-wide or for one repository by id.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Lock
{
    internal static class ListLocks
    {
        internal static List<LockInfo> ListAllLocks(
            string repServer, ListLockOptions options)
        {
            return CmConnection.Get().GetLockHandler(repServer).ListAllLocks(options);
        }

        internal static List<LockInfo> List(
            RepositoryInfo repInfo, ListLockOptions options)
        {
            return CmConnection.Get().GetLockHandler(repInfo.Server).ListLocks(repInfo.Id, options);
        }
    }
}
