/*
 * Fetches lock rules and lock lists from servers and treats an unreachable server as having none.
 * The two lookup methods fill dictionaries that the caller owns, keyed by server or by repository
 * spec. Each key is therefore fetched at most once for the life of that dictionary, even when its
 * fetch returned nothing.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace Codice.Client.Common.Locks
{
    public static class ServerLocks
    {
        public static LockRule GetLockRule(RepositorySpec repSpec)
        {
            try
            {
                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);
                return itemHandler.GetLockRule(repSpec.Name);
            }
            catch (Exception ex)
            {
                // Only unreachable-server errors are swallowed and turned into null; any other
                // error propagates.
                if (!CmSocketError.IsUnreachableServerError(ex))
                    throw;
            }

            return null;
        }

        public static Dictionary<Guid, LockInfo> GetLocksForServerByItemGuid(
            string server,
            Dictionary<string, Dictionary<Guid, LockInfo>> locksByItemByServer)
        {
            Dictionary<Guid, LockInfo> locksByItemServer;

            // A cached entry is returned as it is, even when it is empty.
            if (locksByItemByServer.TryGetValue(server, out locksByItemServer))
                return locksByItemServer;

            IList<LockInfo> locks = GetLocksForServer(server);

            locksByItemServer = new Dictionary<Guid, LockInfo>();

            // The map is registered before the null check. A server that returned null or no locks
            // is then cached as an empty map and not asked again.
            locksByItemByServer[server] = locksByItemServer;

            if (locks == null || locks.Count == 0)
                return locksByItemServer;

            foreach (LockInfo lockInfo in locks)
                locksByItemServer.Add(lockInfo.ItemGuid, lockInfo);

            return locksByItemServer;
        }

        public static void GetLocksForRepoByItemId(
            RepositorySpec repSpec,
            Dictionary<RepositorySpec, Dictionary<long, LockInfo>> locksByItemByRepSpec)
        {
            // The result goes into the dictionary rather than the return value. Any existing
            // entry, even an empty one, skips the fetch.
            if (locksByItemByRepSpec.ContainsKey(repSpec))
                return;

            IList<LockInfo> locks = GetLocksForRepo(repSpec);

            Dictionary<long, LockInfo> locksByItemRep = new Dictionary<long, LockInfo>();

            locksByItemByRepSpec[repSpec] = locksByItemRep;

            if (locks == null || locks.Count == 0)
                return;

            // Keyed by numeric item id, and Add throws on a repeated id.
            foreach (LockInfo lockInfo in locks)
                locksByItemRep.Add(lockInfo.ItemId, lockInfo);
        }

        static IList<LockInfo> GetLocksForServer(string server)
        {
            try
            {
                return GetLockHandler(server).ListAllLocks(ListLockOptions.All);
            }
            catch (Exception ex)
            {
                if (!CmSocketError.IsUnreachableServerError(ex))
                    throw;
            }

            return null;
        }

        static IList<LockInfo> GetLocksForRepo(RepositorySpec repSpec)
        {
            try
            {
                // The spec is resolved to get the server name and the numeric repository id that
                // the lock handler needs.
                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
                return GetLockHandler(repInfo.Server).ListLocks(repInfo.Id, ListLockOptions.All);
            }
            catch (Exception ex)
            {
                // A server that reports per-repository lock listing as unsupported is treated like
                // an unreachable one: null here, and an empty map for the caller.
                if (!CmSocketError.IsUnreachableServerError(ex) &&
                    !IsListLocksByRepNotSupportedException(ex))
                    throw;
            }

            return null;
        }

        static bool IsListLocksByRepNotSupportedException(Exception ex)
        {
            CmException cmEx = ex as CmException;

            if (cmEx == null)
                return false;

            return cmEx.KeyMessage == "LIST_LOCKS_BY_REP_NOT_SUPPORTED";
        }

        static ILockHandler GetLockHandler(string server)
        {
            return CmConnection.Get().GetLockHandler(server);
        }
    }
}
