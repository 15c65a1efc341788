/*
 * Hands client connections to one background thread that calls ReceiveAsync on each in arrival
 * order. The instance is a lazy singleton whose constructor starts that thread. Enqueue and Stop
 * lock the queue, change it or the exit flag, and pulse the same monitor that Run waits on. Run
 * logs receives that take 200 ms or more and any exception, so one failing connection does not end
 * the loop.
 */
namespace PlasticPipe.Server
{
    public class NetworkThread
    {
        public static void Stop()
        {
            // The lock and Pulse let a Run loop blocked in Wait see the exit flag. Clearing
            // mInstance makes the next Get build a new instance with a new thread.
            lock (Get().mConns)
            {
                Get().mbExit = true;
                System.Threading.Monitor.Pulse(Get().mConns);
                mInstance = null;
            }
        }

        internal static void Enqueue(IConnectionFromClient conn)
        {
            lock (Get().mConns)
            {
                Get().mConns.Enqueue(conn);
                // Pulse wakes the network thread if it is blocked in Wait on an empty queue.
                System.Threading.Monitor.Pulse(Get().mConns);
            }
        }

        private void Run()
        {
            LogInit.InitLogForNetworkThread();

            while (!mbExit)
            {
                IConnectionFromClient conn;

                lock(mConns)
                {
                    if (mConns.Count == 0)
                    {
                        // Wait gives up the lock until Enqueue or Stop pulses this monitor.
                        System.Threading.Monitor.Wait(mConns);
                    }

                    // Checked after waking because Stop pulses the same monitor with nothing
                    // enqueued.
                    if (mbExit)
                        return;

                    conn = mConns.Dequeue();
                }

                if (mbExit)
                    return;

                int ini = System.Environment.TickCount;
                try
                {
                    conn.ReceiveAsync();

                    // TickCount is in milliseconds; for example, 50 before and 310 after gives 260
                    // and a "too slow" log line.
                    int delay = System.Environment.TickCount - ini;

                    if (delay >= 200)
                        mLog.InfoFormat("NetworkThread.Run: ReceiveAsync too slow - {0}ms.", delay);
                }
                catch (System.Exception ex)
                {
                    mLog.InfoFormat("NetworkThread.Run: ReceiveAsync failed after {0}ms. {1} {2}",
                        System.Environment.TickCount - ini, ex.GetType(), ex.Message);
                    mLog.Debug(ex.StackTrace);
                }
            }

            mInstance = null;
        }

        /// <summary>
        /// Double-checked locking: the unlocked test skips mLock once the instance exists, and the
        /// second test stops two racing callers from each building a thread.
        /// </summary>
        private static NetworkThread Get()
        {
            if (mInstance == null)
            {
                lock (mLock)
                {
                    if (mInstance == null)
                        mInstance = new NetworkThread();
                }
            }

            return mInstance;
        }

        internal interface IConnectionFromClient
        {
            void ReceiveAsync();
        }

        NetworkThread()
        {
            System.Threading.Thread thread = new System.Threading.Thread(new
                System.Threading.ThreadStart(this.Run));
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private System.Collections.Generic.Queue<IConnectionFromClient> mConns =
            new System.Collections.Generic.Queue<IConnectionFromClient>();
        private bool mbExit = false;

        private static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("Channel");

        private static NetworkThread mInstance = null;
        private static object mLock = new object();
    }
}
