/*
 * Decides whether two server strings name the same server by comparing the instance Guids the
 * servers report, cached per server name. Each lookup runs under a call context for the server's
 * organization, and the caller's context is restored afterwards. A failed lookup is cached as
 * Guid.Empty, so that server counts as unavailable from then on without a retry.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.CM.Common
{
    public abstract class ServerComparer : IIsSameServer
    {
        public abstract bool IsSameServer(string server);

        /// <summary>
        /// Names that are equal ignoring case, or a null or empty name on either side, count as the
        /// same with no lookup. Otherwise both ids are fetched first, which caches them. If either
        /// server is unavailable the result is false, even when both failed with Guid.Empty.
        /// </summary>
        public bool AreSameServer(string serverA, string serverB)
        {
            if (string.Equals(serverA, serverB, StringComparison.OrdinalIgnoreCase))
                return true;

            if (serverA == null || serverA == String.Empty)
            {
                return true;
            }
            if (serverB == null || serverB == String.Empty)
            {
                return true;
            }

            Guid guidOfServerA = GetServerId(serverA);
            Guid guidOfServerB = GetServerId(serverB);

            if (!IsServerAvailable(serverA))
            {
                return false;
            }

            if (!IsServerAvailable(serverB))
            {
                return false;
            }

            return guidOfServerA.Equals(guidOfServerB);
        }

        public Guid GetServerId(string server)
        {
            // A cached value, including a Guid.Empty from an earlier failure, is returned without
            // contacting the server.
            object serverId = GetServerIdFromCache(server);
            if (serverId != null)
                return (Guid)serverId;

            CmCallContext savedCallContext = CmCallContext.Current.Get();
            // With no current context, null credentials create one, so the finally block has a
            // context to restore.
            if (savedCallContext == null)
            {
                CmCallContext.Current.SetCredentials(null);
                savedCallContext = CmCallContext.Current.Get();
            }

            try
            {
                // Replaces the current context with a clone for the server's organization, then
                // clears the transaction of that new current context.
                CmCallContext.Current.CloneAndSetCallContext(
                    ServerOrganizationParser.GetOrganizationFromServer(server));
                CmCallContext.Current.CleanCurrentTransaction();

                IInfoHandler infoHandler = GetInfoHandler(server);
                serverId = infoHandler.GetServerInstanceId();

                AddServerToCache(server, serverId);

                return (Guid)serverId;
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("Server {0} is not available, adding it to the cache with Guid.Empty " +
                    "to mark it as unavailable. Error:{1}{2}{3}",
                    server, ex.Message, Environment.NewLine, ex.StackTrace);

                // Any exception is cached as Guid.Empty, so IsServerAvailable later reports this
                // server as unavailable.
                AddServerToCache(server, Guid.Empty);

                return Guid.Empty;
            }
            finally
            {
                CmCallContext.Current.Set(savedCallContext);
            }
        }

        /// <summary>
        /// Reads the cache only: a missing entry or Guid.Empty counts as unavailable.
        /// </summary>
        bool IsServerAvailable(string server)
        {
            object serverId = GetServerIdFromCache(server);
            if (serverId != null)
            {
                Guid guidEmpty = Guid.Empty;
                if (guidEmpty.Equals(serverId))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites any existing entry; the -1 timeout waits for the lock with no limit.
        /// </summary>
        public void AddServerToCache(string server, object id)
        {
            mLockServersCache.AcquireWriterLock(-1);
            try
            {
                mServerIdCache[server] = id;
            }
            finally
            {
                mLockServersCache.ReleaseWriterLock();
            }
        }

        protected object GetServerIdFromCache(string server)
        {
            mLockServersCache.AcquireReaderLock(-1);
            try
            {
                object serverId;
                if (mServerIdCache.TryGetValue(server, out serverId))
                    return serverId;

                return null;
            }
            finally
            {
                mLockServersCache.ReleaseReaderLock();
            }
        }

        protected abstract IInfoHandler GetInfoHandler(string server);

        Dictionary<string, object> mServerIdCache = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
        ReaderWriterLock mLockServersCache = new ReaderWriterLock();

        protected static readonly ILog mLog = LogManager.GetLogger("ServerComparer");
    }
}
