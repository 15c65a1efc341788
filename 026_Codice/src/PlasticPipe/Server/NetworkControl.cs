/*
 * Gives the server one place to pause, resume or stop every registered network listener, using a
 * shared static list that Register fills and that each operation walks under a lock on that list.
 * PauseNetwork also drops the client connections, while PauseAccept only stops new ones being
 * accepted. StopNetwork also shuts down the worker pool, the network thread and the client
 * connection pool.
 */
using System.Collections.Generic;

using PlasticPipe.Client;

using Codice.LogWrapper;

namespace PlasticPipe.Server
{
    public static class NetworkControl
    {
        /// <summary>
        /// Accepting pauses first, so no new connection arrives while the existing ones are closed;
        /// CloseAll runs after the lock is released.
        /// </summary>
        public static void PauseNetwork()
        {
            lock (mNetworkControllers)
            {
                foreach (INetworkControl controller in mNetworkControllers)
                    controller.PauseAccept();
            }

            ConnectionFromClientList.CloseAll();
        }

        public static void PauseAccept()
        {
            lock (mNetworkControllers)
            {
                foreach (INetworkControl controller in mNetworkControllers)
                    controller.PauseAccept();
            }
        }

        public static void RestartNetwork()
        {
            lock (mNetworkControllers)
            {
                foreach (INetworkControl controller in mNetworkControllers)
                    controller.RestartAccept();
            }
        }

        /// <summary>
        /// Clearing the list means a later pause or restart does nothing until new controllers are
        /// registered.
        /// </summary>
        public static void StopNetwork()
        {
            lock (mNetworkControllers)
            {
                foreach (INetworkControl controller in mNetworkControllers)
                    controller.Stop();

                mNetworkControllers.Clear();
            }

            // Each shutdown step has its own try, so a failure in one is logged and the remaining
            // steps still run.
            try
            {
                WorkerThreadPool.Stop();
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Error trying to stop thread pool. {0}", ex.Message);
                mLog.Debug(ex.StackTrace);
            }

            try
            {
                NetworkThread.Stop();
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Error trying to stop network thread. {0}", ex.Message);
            }

            try
            {
                ClientConnectionPool.Shutdown();
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Error trying to stop client connection pool. {0}", ex.Message);
                mLog.Debug(ex.StackTrace);
            }
        }

        internal static void Register(INetworkControl networkPause)
        {
            lock (mNetworkControllers)
            {
                mNetworkControllers.Add(networkPause);
            }
        }

        static List<INetworkControl> mNetworkControllers = new List<INetworkControl>();
        static readonly ILog mLog = LogManager.GetLogger("Channel");
    }
}
