/*
 * Holds a stack of idle connections to one server. GetConnection pops the most recently released
 * connection, closes any that are no longer alive, and asks the creator for a new one (passing
 * this pool) when none is left. ReleaseConnection stamps a connection with the current time and
 * pushes it back, and CloseIdleSince uses that stamp to close those released before a limit. The
 * list is locked only while it changes; liveness checks, closing and creation happen outside the
 * lock.
 */
using System;
using System.Collections.Generic;

namespace PlasticPipe.Client
{
    /// <summary>
    /// The idle connections to one server. A released connection waits here for the next call;
    /// a canceled one is closed and forgotten.
    /// </summary>
    public class HostConnectionPool
    {
        internal IClientConnection GetConnection(
            PlasticServer server, IConnectionCreator connCreator, int connTimeoutMillisec)
        {
            while (true)
            {
                IClientConnection idle = null;
                lock (mIdle)
                {
                    if (mIdle.Count > 0)
                    {
                        // Taking from the end is last-in first-out. The most recently used
                        // connection is reused first, while older ones age toward the collector's
                        // limit.
                        idle = mIdle[mIdle.Count - 1];
                        mIdle.RemoveAt(mIdle.Count - 1);
                    }
                }

                if (idle == null)
                    break;

                if (idle.IsAlive())
                    return idle;

                idle.Close();
            }

            return connCreator.CreateConnection(server, this, connTimeoutMillisec);
        }

        public void ReleaseConnection(IClientConnection conn)
        {
            conn.SetControlTime(DateTime.Now);

            lock (mIdle)
                mIdle.Add(conn);
        }

        public void CancelConnection(IClientConnection conn)
        {
            // Removing a connection that is not in the list does nothing, and the connection is
            // closed either way.
            lock (mIdle)
                mIdle.Remove(conn);

            conn.Close();
        }

        /// <summary>
        /// Closes the idle connections released before the given time.
        /// </summary>
        internal void CloseIdleSince(DateTime limit)
        {
            List<IClientConnection> toClose = new List<IClientConnection>();

            lock (mIdle)
            {
                // The loop walks backwards so RemoveAt does not shift entries that are still to be
                // visited.
                for (int i = mIdle.Count - 1; i >= 0; i--)
                {
                    // Example: with a limit of 10:03:00, a stamp of 10:02:59 is closed and a stamp
                    // of 10:03:00 is kept.
                    if (mIdle[i].GetControlTime() >= limit)
                        continue;

                    toClose.Add(mIdle[i]);
                    mIdle.RemoveAt(i);
                }
            }

            foreach (IClientConnection conn in toClose)
                conn.Close();
        }

        internal void CloseAll()
        {
            // Every stamp earlier than DateTime.MaxValue qualifies, so all idle connections are
            // closed.
            CloseIdleSince(DateTime.MaxValue);
        }

        readonly List<IClientConnection> mIdle = new List<IClientConnection>();
    }
}
