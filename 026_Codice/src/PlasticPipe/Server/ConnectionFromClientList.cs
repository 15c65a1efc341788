/*
 * Keeps a process-wide list of client connections behind one lock, plus an optional background
 * collector that closes connections that are idle or stuck. Callers Add and Remove connections,
 * and reads return copies so connections can be finished without holding the lock. About once a
 * minute the collector copies the list and closes connections that waited too long in receive,
 * stayed too long in SSL authentication, or handled no request since they were created.
 * TimeInBeginReceive is a per-connection timer that counts waiting time only while no method is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.LogWrapper;

namespace PlasticPipe.Server
{
    public static class ConnectionFromClientList
    {
        public enum Status
        {
            Waiting,
            SslAuth,
            Active
        }

        /// <summary>
        /// Creates and starts a collector with the three timeouts in milliseconds.
        /// </summary>
        public static void StartCollector(
            int connWaitingInBeginReceiveTimeoutMillis,
            int connProcessingSslAuthTimeoutMillis,
            int connUnusedTimeoutMillis)
        {
            mCollector = new Collector(
                connWaitingInBeginReceiveTimeoutMillis,
                connProcessingSslAuthTimeoutMillis,
                connUnusedTimeoutMillis);

            mCollector.Run();
        }

        /// <summary>
        /// Blocks until the collector thread has ended; it does nothing if no collector was ever
        /// started.
        /// </summary>
        public static void StopCollector()
        {
            if (mCollector != null)
                mCollector.Stop();
        }

        public static int GetCount()
        {
            lock (mLock)
            {
                return mList.Count;
            }
        }

        public static void Add(IConnection conn)
        {
            lock (mLock)
            {
                mList.Add(conn);
            }
        }

        /// <summary>
        /// Swaps in an empty list under the lock, then finishes the old connections outside it.
        /// </summary>
        public static void ResetForTesting()
        {
            List<IConnection> insideList;
            lock (mLock)
            {
                insideList = mList;
                mList = new List<IConnection>();
            }

            foreach (IConnection conn in insideList)
                conn.FinishConn();
        }

        /// <summary>
        /// Connections are closed from a copy so the lock is not held while they finish and the
        /// list can change in the meantime.
        /// </summary>
        public static void CloseAll()
        {
            List<IConnection> copy;

            lock (mLock)
            {
                copy = new List<IConnection>(mList);
            }

            foreach (IConnection conn in copy)
                conn.FinishConn();
        }

        public static List<IConnection> GetConnections()
        {
            lock (mLock)
            {
                return new List<IConnection>(mList);
            }
        }

        /// <summary>
        /// Removes the first matching entry, and does nothing if the connection is not in the list.
        /// </summary>
        internal static void Remove(IConnection conn)
        {
            lock (mLock)
            {
                mList.Remove(conn);
            }
        }

        /// <summary>
        /// Not readonly because ResetForTesting replaces the whole list.
        /// </summary>
        static List<IConnection> mList = new List<IConnection>();

        static readonly object mLock = new object();

        public interface IConnection
        {
            void FinishConn();
            int GetMsecWaitingInBeginReceive();
            long GetId();
            string GetUnderlyingProtocol();
            Status GetCurrentStatus();
            DateTime GetUtcDateCreated();
            DateTime GetUtcDateEnteredCurrentStatus();
            string GetClientAddress();
            string GetLocalEndPoint();
            long GetRequestAttendedCount();
        }

        internal class Collector
        {
            internal Collector(
                int connWaitingInBeginReceiveTimeoutMillis,
                int connProcessingSslAuthTimeoutMillis,
                int connUnusedTimeoutMillis)
            {
                mConnWaitingInBeginReceiveTimeoutMillis = connWaitingInBeginReceiveTimeoutMillis;
                mConnProcessingSslAuthTimeoutMillis = connProcessingSslAuthTimeoutMillis;
                mConnUnusedTimeoutMillis = connUnusedTimeoutMillis;
            }

            /// <summary>
            /// A background thread, so it does not keep the process alive on shutdown.
            /// </summary>
            internal void Run()
            {
                mThread = new Thread(ThreadProc);
                mThread.IsBackground = true;
                mThread.Name = "ConnectionCollector";
                mThread.Start();
            }

            /// <summary>
            /// Sets the flag and pulses under the collector's own lock, which wakes the thread from
            /// its wait at once rather than after a full interval; Join then waits for the thread
            /// to exit.
            /// </summary>
            internal void Stop()
            {
                if (mThread == null)
                    return;

                int nTickStart = Environment.TickCount;

                lock (mLock)
                {
                    mbFinish = true;
                    Monitor.Pulse(mLock);
                }

                mThread.Join();
                mThread = null;

                mLog.DebugFormat("Connection collector finished in {0} ms",
                    (Environment.TickCount - nTickStart));
            }

            void ThreadProc()
            {
                while (true)
                {
                    try
                    {
                        lock (mLock)
                        {
                            // Checking the flag before waiting means a Stop that pulsed before the
                            // thread began waiting is not missed.
                            if (mbFinish)
                            {
                                break;
                            }

                            // Wait returns true only when Stop pulses; after a 60-second timeout
                            // it returns false and a scan follows.
                            if (Monitor.Wait(
                                    mLock,
                                    SLEEP_MILLIS))
                            {
                                mLog.Info("Thread finishing");
                                break;
                            }
                        }

                        List<IConnection> list = ConnectionFromClientList.GetConnections();
                        mLog.InfoFormat("{0} connections in the list", list.Count);

                        // The checks run in order and the first one that closes a connection skips
                        // the rest; for example, with an unused timeout of 300000, a connection
                        // created six minutes ago that has handled no request is closed.
                        foreach (IConnection conn in list)
                        {
                            if (conn.GetMsecWaitingInBeginReceive() >
                                mConnWaitingInBeginReceiveTimeoutMillis)
                            {
                                mLog.InfoFormat(
                                    "Connection [{0}] has been waiting for more than {1} ms doing nothing... closing",
                                    conn.GetId(), mConnWaitingInBeginReceiveTimeoutMillis);

                                conn.FinishConn();
                                continue;
                            }

                            // Time in SSL authentication is measured from when the connection
                            // entered its current status, not from when it was created.
                            if (conn.GetCurrentStatus() == Status.SslAuth)
                            {
                                TimeSpan elapsedInSslAuth =
                                    DateTime.UtcNow - conn.GetUtcDateEnteredCurrentStatus();

                                if (elapsedInSslAuth.TotalMilliseconds >
                                    mConnProcessingSslAuthTimeoutMillis)
                                {
                                    mLog.InfoFormat(
                                        "Connection [{0}] has been waiting for more than {1} ms in SSL Auth. Closing",
                                        conn.GetId(), mConnProcessingSslAuthTimeoutMillis);

                                    conn.FinishConn();
                                    continue;
                                }
                            }

                            // A connection that has handled at least one request is never closed
                            // by this check, however old it is.
                            if (conn.GetRequestAttendedCount() == 0)
                            {
                                TimeSpan elapsed = DateTime.UtcNow - conn.GetUtcDateCreated();

                                if (elapsed.TotalMilliseconds > mConnUnusedTimeoutMillis)
                                {
                                    mLog.InfoFormat(
                                        "Connection [{0}] has been waiting for more than {1} ms and didn't process a single request. Closing.",
                                        conn.GetId(), mConnUnusedTimeoutMillis);

                                    conn.FinishConn();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        mLog.ErrorFormat(
                            "Error happened in connection collector thread: {0}",
                            ex.Message);
                    }
                }
            }

            Thread mThread = null;
            bool mbFinish = false;
            readonly object mLock = new object();

            readonly int mConnWaitingInBeginReceiveTimeoutMillis;
            readonly int mConnProcessingSslAuthTimeoutMillis;
            readonly int mConnUnusedTimeoutMillis;

            /// <summary>
            /// The interval between scans, so each timeout is enforced up to a minute late.
            /// </summary>
            const int SLEEP_MILLIS = 60000;

            static readonly ILog mLog =
                LogManager.GetLogger("ConnectionFromClientList.Collector");
        }

        /// <summary>
        /// Enter starts the timer and LeaveMethod restarts it; GetMsecs returns 0 when not inside
        /// or while a method runs. For example, Enter at tick 1000 and GetMsecs at 4000 give 3000,
        /// and a LeaveMethod at 9000 followed by GetMsecs at 9500 gives 500.
        /// </summary>
        internal class TimeInBeginReceive
        {
            internal void Enter()
            {
                lock (mLock)
                {
                    mbInside = true;
                    mStartTime = Environment.TickCount;
                }
            }

            internal void Leave()
            {
                lock (mLock)
                {
                    mbInside = false;
                }
            }

            internal void EnterMethod()
            {
                lock (mLock)
                {
                    mbProcessingMethod = true;
                }
            }

            internal void LeaveMethod()
            {
                lock (mLock)
                {
                    mbProcessingMethod = false;
                    mStartTime = Environment.TickCount;
                }
            }

            internal int GetMsecs()
            {
                lock (mLock)
                {
                    if (!mbInside)
                        return 0;

                    if (mbProcessingMethod)
                        return 0;

                    return Environment.TickCount - mStartTime;
                }
            }

            bool mbInside = false;
            bool mbProcessingMethod = false;
            int mStartTime;
            object mLock = new object();
        }

        static Collector mCollector;
    }
}
