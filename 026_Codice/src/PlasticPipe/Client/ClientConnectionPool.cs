/*
 * Hands out connections to servers from one HostConnectionPool per server OriginalUrl, and can run
 * a timer that closes connections left idle too long. GetConnection creates the pool for a url on
 * first use while holding the lock on mPools, then asks that pool for a connection after releasing
 * it. StartConnectionCollector starts a timer that fires every COLLECT_PERIOD; each tick copies
 * the pool list and closes connections released more than IDLE_TIMEOUT earlier. Shutdown stops the
 * timer, empties the map and closes the idle connections of every pool it removed; a later
 * GetConnection creates new pools.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PlasticPipe.Client
{
    /// <summary>
    /// One HostConnectionPool per server url. The collector closes connections that stayed idle
    /// longer than IDLE_TIMEOUT.
    /// </summary>
    public static class ClientConnectionPool
    {
        public static IClientConnection GetConnection(
            PlasticServer server, IConnectionCreator connCreator, int connTimeoutMillisec)
        {
            HostConnectionPool pool;

            // The lock guards only the dictionary. The pool's own GetConnection, which may open a
            // new connection, runs after the lock is released, so a slow connect to one server
            // does not block callers of other servers.
            lock (mPools)
            {
                if (!mPools.TryGetValue(server.OriginalUrl, out pool))
                {
                    pool = new HostConnectionPool();
                    mPools.Add(server.OriginalUrl, pool);
                }
            }

            return pool.GetConnection(server, connCreator, connTimeoutMillisec);
        }

        public static void StartConnectionCollector()
        {
            lock (mPools)
            {
                // Calls after the first do nothing until Shutdown sets the timer back to null.
                if (mCollector != null)
                    return;

                mCollector = new Timer(
                    CollectIdleConnections, null, COLLECT_PERIOD, COLLECT_PERIOD);
            }
        }

        public static void Shutdown()
        {
            List<HostConnectionPool> pools;

            lock (mPools)
            {
                if (mCollector != null)
                {
                    mCollector.Dispose();
                    mCollector = null;
                }

                // The pools are copied and the map is cleared inside the lock, but they are closed
                // outside it, so closing sockets never holds mPools.
                pools = new List<HostConnectionPool>(mPools.Values);
                mPools.Clear();
            }

            foreach (HostConnectionPool pool in pools)
                pool.CloseAll();
        }

        static void CollectIdleConnections(object state)
        {
            List<HostConnectionPool> pools;
            lock (mPools)
                pools = new List<HostConnectionPool>(mPools.Values);

            // Example: a tick at 10:05:00 gives a limit of 10:03:00, and connections released
            // before then are closed. Because ticks come every 30 seconds, an idle connection can
            // live up to about two and a half minutes.
            DateTime limit = DateTime.Now - IDLE_TIMEOUT;

            foreach (HostConnectionPool pool in pools)
                pool.CloseIdleSince(limit);
        }

        static readonly TimeSpan IDLE_TIMEOUT = TimeSpan.FromMinutes(2);
        static readonly TimeSpan COLLECT_PERIOD = TimeSpan.FromSeconds(30);

        static readonly Dictionary<string, HostConnectionPool> mPools =
            new Dictionary<string, HostConnectionPool>();
        static Timer mCollector;
    }
}
