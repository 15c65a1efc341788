/*
 * Keeps one background control connection to a tube service and passes each data socket it
 * delivers into the regular client-connection pipeline. Initialize builds a listener that holds
 * the stub list, buffer pool, access checks and certificate; if a certificate is available, it
 * then starts a background thread that connects and listens. ConnectToPlasticTube instead connects
 * on the caller's thread and starts a thread that only listens, while DisconnectFromPlasticTube
 * stops the connection and waits briefly for that thread. mTubeControlConnection and mTubeThread
 * are assigned only under mTubeLock.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

using PlasticPipe.Server;
using PlasticPipe.Tube;
using PlasticPipe.Client;
using PlasticPipe.Certificates;

using Codice.Utils;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

namespace PlasticPipe.PlasticProtocol.Server
{
    public class TubeServer
    {
        public void Initialize(
            int connTimeoutMillisec,
            DnsResolveNameToIp dnsNameToIp,
            ConnectionFromClient.IStubList stubList,
            FlexibleBufferPool lz4BufferPool,
            ConnectionFromClient.ICheckNetworkAllowList checkNetworkAllowList,
            ConnectionFromClient.IDenyAccessToUser denyAccessToUser,
            X509Certificate x509Certificate)
        {
            // With no certificate supplied, a self-signed one is created; it can still be null if
            // loading the generated file fails, and then the tube is not started.
            if (x509Certificate == null)
                x509Certificate = AutoGenerateSslCert();

            // The listener and resolver are stored before the certificate check, so both fields
            // are set even when the tube is not started.
            mTubeListener = new TubeListener(
                stubList, lz4BufferPool, checkNetworkAllowList, denyAccessToUser, x509Certificate);
            mDnsNameToIp = dnsNameToIp;

            if (x509Certificate == null)
                return;

            // The connect runs on a background thread, so Initialize returns without waiting on
            // the network; a missing configuration makes it return without starting anything.
            AsyncConnectToPlasticTube(connTimeoutMillisec);
        }

        /// <summary>
        /// Unlike the Initialize path, a missing configuration here throws CmException, and
        /// exceptions from Connect reach the caller because Connect runs on this thread.
        /// </summary>
        public void ConnectToPlasticTube(int connTimeoutMillisec)
        {
            PlasticTubeConfiguration tubeConfig = ReadConfiguration();

            if (tubeConfig == null)
                throw new CmException("TUBE_CONF_UNAVAILABLE");

            lock (mTubeLock)
            {
                // If the thread is alive and still connected, nothing is done; if it is alive but
                // disconnected, it is torn down first so the old control connection stops before
                // being replaced.
                if (IsThreadTubeAlive())
                {
                    if (IsConnectedToPlasticTube())
                        return;

                    DisconnectFromPlasticTube();
                }

                mTubeControlConnection = new TubeControlConnection(tubeConfig, mTubeListener, mDnsNameToIp);
                mTubeControlConnection.Connect(connTimeoutMillisec);

                // The thread runs Listen rather than ConnectAndListen because Connect has already
                // been called above.
                mTubeThread = StartBackgroundThread(Listen, connTimeoutMillisec);
            }
        }

        public void DisconnectFromPlasticTube()
        {
            lock (mTubeLock)
            {
                // A null thread means nothing was started or a disconnect already ran, so repeated
                // calls return immediately.
                if (mTubeThread == null)
                    return;

                // Disconnecting first gives the listen loop a chance to end; the thread is then
                // waited on and aborted only if it outlives the wait.
                mTubeControlConnection.Disconnect();
                WaitThreadToFinish(mTubeThread);

                if (mTubeThread.IsAlive)
                    mTubeThread.Abort();

                // Clearing both fields makes IsConnectedToPlasticTube return false and lets the
                // next connect create fresh objects.
                mTubeThread = null;
                mTubeControlConnection = null;
            }
        }

        public bool IsConnectedToPlasticTube()
        {
            lock (mTubeLock)
            {
                if (mTubeControlConnection == null)
                    return false;

                return mTubeControlConnection.IsConnected();
            }
        }

        void AsyncConnectToPlasticTube(int connTimeoutMillisec)
        {
            lock (mTubeLock)
            {
                PlasticTubeConfiguration tubeConfig = ReadConfiguration();

                if (tubeConfig == null)
                    return;

                mTubeControlConnection = new TubeControlConnection(
                    tubeConfig, mTubeListener, mDnsNameToIp);

                mTubeThread = StartBackgroundThread(ConnectAndListen, connTimeoutMillisec);
            }
        }

        bool IsThreadTubeAlive()
        {
            return mTubeThread != null && mTubeThread.IsAlive;
        }

        /// <summary>
        /// Polls the thread every SLEEP_TIME_MS until it ends or MAX_TIME_TO_END_THREAD_MS passes:
        /// with 1000 and 100, that is about ten sleeps before giving up. The int subtraction of
        /// TickCount values still gives the right small difference if the counter wraps.
        /// </summary>
        void WaitThreadToFinish(Thread thread)
        {
            int iBegin = Environment.TickCount;

            while (thread.IsAlive)
            {
                int iElapsed = Environment.TickCount - iBegin;

                if (iElapsed > MAX_TIME_TO_END_THREAD_MS)
                    return;

                Thread.Sleep(SLEEP_TIME_MS);
            }
        }

        /// <summary>
        /// Thread entry point: the timeout arrives boxed because ParameterizedThreadStart passes a
        /// single object. Exceptions are logged and not rethrown, since an unhandled exception on
        /// this thread would end the process.
        /// </summary>
        void Listen(object objConnTimeoutMillisec)
        {
            int connTimeoutMillisec = (int)objConnTimeoutMillisec;

            LogInit.InitLogForTubeServerThread();

            try
            {
                mTubeControlConnection.ListenAndReconnect(connTimeoutMillisec);
            }
            catch (ThreadAbortException)
            {
                mLog.InfoFormat("The tube control connection thread was aborted.");
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("the tube control connection thread stopped. {0}", ex.Message);
            }
        }

        /// <summary>
        /// Same as Listen, but the initial connect also happens on this thread; this is the path
        /// Initialize uses.
        /// </summary>
        void ConnectAndListen(object objConnTimeoutMillisec)
        {
            int connTimeoutMillisec = (int)objConnTimeoutMillisec;
            try
            {
                mTubeControlConnection.ConnectAndListen(connTimeoutMillisec);
            }
            catch (ThreadAbortException)
            {
                mLog.InfoFormat("The tube control connection thread was aborted.");
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("the tube control connection thread stopped. {0}", ex.Message);
            }
        }

        /// <summary>
        /// Marking the thread as background lets the process exit without waiting for it; the
        /// timeout is passed as the start argument.
        /// </summary>
        static Thread StartBackgroundThread(
            ParameterizedThreadStart task, int connTimeoutMillisec)
        {
            Thread thread = new Thread(task);
            thread.IsBackground = true;
            thread.Start(connTimeoutMillisec);
            return thread;
        }

        /// <summary>
        /// Any read failure is logged and turned into null, which callers treat as "no tube
        /// configured".
        /// </summary>
        static PlasticTubeConfiguration ReadConfiguration()
        {
            try
            {
                return PlasticTubeConfigurationReader.ReadConfiguration();
            }
            catch (Exception ex)
            {
                mLog.InfoFormat("Can't read plastic tube configuration: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes a self-signed certificate to a pfx file under a fixed name, then loads it back; a
        /// failed load yields null, which stops the tube from starting.
        /// </summary>
        static X509Certificate AutoGenerateSslCert()
        {
            String certPwd = "<pfx-password>";
            String certPath = SelfSignedCertificate.GetFullPathForPfx("ssl-certificate.pfx");
            SelfSignedCertificate.Create(certPath);
            X509Certificate x509 = PfxCertificate.Load(certPath, certPwd);

            if (x509 == null)
            {
                mLog.Warn("Tube won't be initialized because the self-generated certificate was not created correctly");
                return null;
            }

            mLog.Info("Auto-generated SSL certificate created during Tube Server initialization");
            return x509;
        }

        const int MAX_TIME_TO_END_THREAD_MS = 1000;
        const int SLEEP_TIME_MS = 100;

        object mTubeLock = new object();
        Thread mTubeThread = null;
        TubeListener mTubeListener;
        TubeControlConnection mTubeControlConnection = null;
        DnsResolveNameToIp mDnsNameToIp;

        static ILog mLog = LogManager.GetLogger("Tube");

        /// <summary>
        /// Callback invoked for each data socket the control connection hands over; it wraps the
        /// socket as a server-side client connection using the dependencies shared across all
        /// connections.
        /// </summary>
        class TubeListener : TubeControlConnection.IProcessTubeDataConnection
        {
            internal TubeListener(
                ConnectionFromClient.IStubList stubList,
                FlexibleBufferPool lz4BufferPool,
                ConnectionFromClient.ICheckNetworkAllowList checkNetworkAllowList,
                ConnectionFromClient.IDenyAccessToUser denyAccessToUser,
                X509Certificate x509Certificate)
            {
                mStubList = stubList;
                mLz4BufferPool = lz4BufferPool;
                mCheckNetworkAllowList = checkNetworkAllowList;
                mDenyAccessToUser = denyAccessToUser;
                mX509Certificate = x509Certificate;
            }

            void TubeControlConnection.IProcessTubeDataConnection.ProcessTubeDataConnection(
                Socket tubeSocket)
            {
                ConnectionFromClient connection = ConnectionFromClient.Create(
                    new ServerSideSocket(tubeSocket), mStubList, true, mLz4BufferPool,
                    mCheckNetworkAllowList, mDenyAccessToUser);

                try
                {
                    // If starting message processing throws, the connection is finished and the
                    // error is logged but not rethrown, so the control connection that invoked
                    // this callback never sees it.
                    connection.BeginProcessMessages(mX509Certificate);
                }
                catch (Exception ex)
                {
                    ((ConnectionFromClientList.IConnection)connection).FinishConn();
                    mLog.ErrorFormat("Exception caught in TubeListener. " +
                        "ProcessTubeDataConnection: {0} {1}",
                        ex.GetType(), ex.Message);
                }
            }

            readonly ConnectionFromClient.IStubList mStubList;
            readonly FlexibleBufferPool mLz4BufferPool;
            readonly ConnectionFromClient.ICheckNetworkAllowList mCheckNetworkAllowList;
            readonly ConnectionFromClient.IDenyAccessToUser mDenyAccessToUser;
            readonly X509Certificate mX509Certificate;
        }
    }
}
