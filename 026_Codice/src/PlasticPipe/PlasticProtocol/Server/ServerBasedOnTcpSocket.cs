/*
 * Runs a TCP server that accepts client connections on a dedicated background thread and hands
 * each accepted socket to a ConnectionFromClient for message processing. Start launches
 * ThreadProc, which opens a TcpListener and runs AcceptLoop; when AcceptLoop returns without a
 * stop request, the listener is closed and reopened, up to a limited number of failed launches.
 * Stop and the accept thread coordinate through a lock-protected stop flag: Stop sets the flag and
 * then stops the listener so that the blocking accept throws and the thread sees the flag. Socket
 * settings and the certificate are read when each connection is accepted, so updates apply only to
 * connections accepted afterward.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

using Codice.LogWrapper;
using Codice.Utils.Buffers;

using PlasticPipe.Server;

namespace PlasticPipe.PlasticProtocol.Server
{
    public class ServerBasedOnTcpSocket : IPlasticProtocolServer
    {
        public ServerBasedOnTcpSocket(
            ConnectionFromClient.IStubList stubList,
            FlexibleBufferPool compressionBufferPool,
            ConnectionFromClient.ICheckNetworkAllowList checkNetworkAllowList,
            ConnectionFromClient.IDenyAccessToUser denyAccessToUser,
            IPEndPoint bindEndPoint,
            SocketSettings socketSettings,
            bool rejectRemoteRequests,
            bool reuseAddress,
            AcceptLoopParams acceptLoopParams)
        {
            mStubList = stubList;
            mCompressionBufferPool = compressionBufferPool;
            mCheckNetworkAllowList = checkNetworkAllowList;
            mDenyAccessToUser = denyAccessToUser;
            mBindEndPoint = bindEndPoint;
            mSocketSettings = socketSettings;
            mRejectRemoteRequests = rejectRemoteRequests;
            mReuseAddress = reuseAddress;
            mAcceptLoopParams = acceptLoopParams;
        }

        void IPlasticProtocolServer.Start()
        {
            mThread = StartBackgroundThread(ThreadProc);
        }

        void IPlasticProtocolServer.UpdateSocketSettings(SocketSettings socketSettings)
        {
            mSocketSettings = socketSettings;
            mLog.InfoFormat("Port: {0}. Updated socket settings", mBindEndPoint.Port);
        }

        void IPlasticProtocolServer.Stop()
        {
            // The flag is set before the listener is stopped, so the exception raised in the
            // blocked accept is read by the accept thread as a requested shutdown and not as a
            // failure.
            mLog.InfoFormat("Port: {0}. Stopping", mBindEndPoint.Port);

            StopServer();

            // mListener is written by the accept thread, so it is copied into a local before the
            // null check. If it is null here, the accept thread itself stops any listener it
            // creates later, because it checks the stop flag right after StartListening.
            TcpListener listener = mListener;
            if (listener == null)
                return;

            listener.Stop();
            mThread.Join();
        }

        void IPlasticProtocolServer.SetCertificate(X509Certificate cert)
        {
            // The certificate is stored whether or not the server is listening. The log line is
            // written only when a listener already exists.
            if (mListener != null)
                mLog.InfoFormat("Port: {0}. Assigned SSL certificate", mBindEndPoint.Port);

            mX509Certificate = cert;
        }

        static readonly ILog mLog =
            LogManager.GetLogger("networkserver");

        private void ThreadProc()
        {
            // The count is not reset when an exception reaches the catch below, so repeated launch
            // failures use up the retries. It is reset only after a pass that accepted at least
            // one connection.
            int acceptLoopLaunchRetryCount = 0;

            for (; ; )
            {
                try
                {
                    mLog.DebugFormat(
                        "Port: {0}. AcceptLoop launch retry #{1} (out of {2})",
                        mBindEndPoint.Port,
                        ++acceptLoopLaunchRetryCount,
                        mAcceptLoopParams.MaxAcceptLoopLaunchRetries);

                    // The counter is incremented before this comparison. With
                    // MaxAcceptLoopLaunchRetries = 3, passes #1 to #3 run, and on pass #4
                    // StopMainLoopAction is called and the thread ends.
                    if (acceptLoopLaunchRetryCount > mAcceptLoopParams.MaxAcceptLoopLaunchRetries)
                    {
                        mLog.DebugFormat(
                            "Port: {0}. AcceptLoop exceeded the maximum number of launch retries ({1})",
                            mBindEndPoint.Port,
                            mAcceptLoopParams.MaxAcceptLoopLaunchRetries);

                        mAcceptLoopParams.StopMainLoopAction();
                        return;
                    }

                    mListener = StartListening(mBindEndPoint, mRejectRemoteRequests, mReuseAddress);

                    // Covers a Stop call that ran while mListener was still null. Stop found
                    // nothing to stop and returned, so the freshly started listener has to be
                    // closed here.
                    if (IsServerStopped())
                    {
                        TryStopTcpListener(mListener);
                        break;
                    }

                    if (mRejectRemoteRequests)
                    {
                        EnableTcpFastPath.Enable(mListener.Server);
                    }

                    // This call blocks on accepts until the listener is stopped or accepting keeps
                    // failing, and it returns how many sockets were accepted during this pass.
                    uint numberOfConnectionsAccepted = AcceptLoop(mListener);

                    // The server socket is being closed by another thread (probably
                    // via the Stop method).

                    if (IsServerStopped())
                    {
                        break;
                    }

                    mLog.ErrorFormat(
                        "Port: {0}. AcceptLoop exited unexpectedly after {1} connections - Will retry again",
                        mBindEndPoint.Port,
                        numberOfConnectionsAccepted);

                    // The current message has been processed.
                    // Reset the retry count to 0 so we get the same
                    // number of retries for each stream of messages.
                    if (numberOfConnectionsAccepted != 0)
                        acceptLoopLaunchRetryCount = 0;

                    // The failed listener is released before the next pass binds a new one on the
                    // same endpoint.
                    TryStopTcpListener(mListener);

                    mListener = null;
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat(
                        "Port: {0}. There was a fatal error on the TcpServer: {1}.",
                        mBindEndPoint.Port,
                        e.Message);

                    // The server had been intentionally closed.
                    if (IsServerStopped())
                    {
                        break;
                    }

                    mLog.ErrorFormat(
                        "Port: {0}. Will retry to launch the AcceptLoop",
                        mBindEndPoint.Port);
                }
            }

            mLog.DebugFormat("Port: {0}. AcceptLoop thread stopped", mBindEndPoint.Port);
        }

        private static TcpListener StartListening(
            IPEndPoint bindEndPoint,
            bool rejectRemoteRequests,
            bool reuseAddress)
        {
            TcpListener result;

            // In local-only mode, only the port of bindEndPoint is used and the listener binds to
            // the loopback address. The ReuseAddress option is applied only in the other branch.
            if (rejectRemoteRequests)
            {
                // Use the constructor that runs in .NET 3.5.
                mLog.InfoFormat("Server listening locally on port {0}", bindEndPoint.Port);
                result = new TcpListener(IPAddress.Loopback, bindEndPoint.Port);
            }
            else
            {
                result = new TcpListener(bindEndPoint);

                result.Server.SetSocketOption(
                    SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuseAddress);
            }

            // With linger enabled and a zero timeout, closing the listening socket discards
            // pending data at once instead of waiting.
            result.Server.LingerState = new LingerOption(true, 0);
            result.Start();

            return result;
        }

        private uint AcceptLoop(TcpListener listener)
        {
            // consecutive_socket_exceptions stores the value of total_connections at the last
            // accept failure, not a count of failures.
            uint total_connections = 0,
                 consecutive_socket_exceptions = 0;

            for (; ; )
            {
                try
                {
                    mLog.DebugFormat("port {0,4} - Waiting to accept connection", mBindEndPoint.Port);

                    Socket socket1 = AcceptConnection(listener);
                    total_connections++;

                    try
                    {
                        // mSocketSettings is read on every accept, so a call to
                        // UpdateSocketSettings affects only sockets accepted after it. If it is
                        // null, the settings step is skipped.
                        if (mSocketSettings != null)
                            SocketSettings.ApplyToSocket(socket1, mSocketSettings);

                        IServerSideSocket socket2 = new ServerSideSocket(socket1);

                        mLog.DebugFormat(
                            "conn {0,4}. port {1, 4}. Connection accepted from [{2}]",
                            socket2.GetSocketId(), mBindEndPoint.Port, socket2.GetClientAddress());

                        StartProcessMessage(socket2);
                    }
                    catch (SocketException e)
                    {
                        mLog.ErrorFormat(
                            "Unexpected socket exception handling the client connection: {0} ({1})",
                            e.Message, e.SocketErrorCode);

                        mLog.DebugFormat(
                            "StackTrace:{0}{1}",
                            System.Environment.NewLine, e.StackTrace);
                    }
                }
                catch (SocketException e)
                {
                    if (IsServerStopped())
                    {
                        break;
                    }

                    mLog.ErrorFormat(
                       "Unexpected socket Exception caught in the accept loop. Finishing thread. {0} {1}. Error code: {2}",
                       e.GetType(), e.Message, e.SocketErrorCode);

                    mLog.DebugFormat(
                        "StackTrace:{0}{1}",
                        System.Environment.NewLine, e.StackTrace);

                    // Prevent an endless loop when the port keeps failing (e.g. access
                    // denied caused by a firewall): stop if no connection was accepted
                    // since the previous socket exception.
                    if (consecutive_socket_exceptions == total_connections)
                    {
                        break;
                    }

                    consecutive_socket_exceptions = total_connections;
                }
                catch (Exception e)
                {
                    // Any exception that is not a SocketException ends this pass after the first
                    // occurrence, unlike socket errors.
                    if (IsServerStopped())
                    {
                        break;
                    }

                    mLog.ErrorFormat(
                        "Exception caught in the accept loop. Socket accept thread stopped: {0} {1}",
                        e.GetType(), e.Message);

                    mLog.DebugFormat(
                        "StackTrace:{0}{1}",
                        System.Environment.NewLine, e.StackTrace);

                    break;
                }
            }

            return total_connections;
        }

        private static Socket AcceptConnection(TcpListener listener)
        {
            Socket connSocket = listener.AcceptSocket();

            try
            {
                // Each accepted socket gets the TCP-level Debug option and a 3-second linger,
                // unlike the zero linger set on the listening socket.
                connSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                LingerOption lingerOption = new LingerOption(true, 3);
                connSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);

                return connSocket;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "Error happened during accept connection: {0}",
                    e.Message);

                // If setting the options fails, the accepted socket is closed and the exception is
                // rethrown, so AcceptLoop treats it like a failed accept.
                connSocket.Close();

                throw;
            }
        }

        private void StartProcessMessage(IServerSideSocket socket)
        {
            // mX509Certificate is read when each connection is created, so a later SetCertificate
            // affects only newly accepted connections.
            ConnectionFromClient connFromClient = ConnectionFromClient.Create(
                socket, mStubList, false, mCompressionBufferPool, mCheckNetworkAllowList, mDenyAccessToUser);

            try
            {
                if (mRejectRemoteRequests)
                    connFromClient.PortIsListeningLocallyOnly();

                connFromClient.BeginProcessMessages(mX509Certificate);
            }
            catch (Exception e)
            {
                ((ConnectionFromClientList.IConnection)connFromClient).FinishConn();

                mLog.ErrorFormat(
                    "Exception caught in SocketServer. StartProcessMessage: {0} {1}",
                    e.GetType(),
                    e.Message);
            }
        }

        private static void TryStopTcpListener(TcpListener listener)
        {
            // A null listener is ignored and errors from Stop are suppressed, so this is usable on
            // a listener in any state.
            if (listener == null)
                return;

            try
            {
                listener.Stop();
            }
            catch { }
        }

        private static Thread StartBackgroundThread(ThreadStart task)
        {
            Thread result = new Thread(task);

            // As a background thread, it does not keep the process alive once the foreground
            // threads have exited.
            result.IsBackground = true;
            result.Name = "ServerBasedOnTcpSocket_AcceptLoop";
            result.Start();

            return result;
        }

        bool IsServerStopped()
        {
            // The lock makes the flag written by the Stop caller visible to the accept thread. The
            // flag is only ever set to true.
            lock (mServerStoppedLock)
            {
                return mbIsServerStopped;
            }
        }

        void StopServer()
        {
            lock (mServerStoppedLock)
            {
                mbIsServerStopped = true;
            }
        }

        ConnectionFromClient.IStubList mStubList;

        /// <summary>
        /// Written by the accept thread on each launch pass and read by Stop from another thread.
        /// </summary>
        TcpListener mListener;
        bool mbIsServerStopped = false;
        readonly object mServerStoppedLock = new object();
        readonly bool mRejectRemoteRequests;
        readonly bool mReuseAddress;
        readonly IPEndPoint mBindEndPoint;

        Thread mThread;
        X509Certificate mX509Certificate = null;
        SocketSettings mSocketSettings;
        AcceptLoopParams mAcceptLoopParams;

        FlexibleBufferPool mCompressionBufferPool;
        ConnectionFromClient.ICheckNetworkAllowList mCheckNetworkAllowList;
        ConnectionFromClient.IDenyAccessToUser mDenyAccessToUser;
    }
}
