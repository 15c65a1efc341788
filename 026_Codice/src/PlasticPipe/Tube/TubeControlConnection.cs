/*
 * Keeps a control connection to a tube server and turns that server's requests into data sockets.
 * A TCP client sends a create-control packet with the configured credentials and checks the reply;
 * the listen loop then sends keep-alives when idle and, for each data request, opens a second
 * socket to the same server, authenticates it with SSL, sends an ack and hands the raw socket to
 * IProcessTubeDataConnection. A failed loop closes the connection and rebuilds it after a backoff
 * delay. mLock guards the current connection and the stopped flag that Disconnect sets.
 */
using System;
using System.Threading;
using PlasticPipe.Client;
namespace PlasticPipe.Tube
{
    internal class TubeControlConnection
    {
        internal TubeControlConnection(
            Codice.CM.Common.PlasticTubeConfiguration tubeConfig,
            IProcessTubeDataConnection server,
            DnsResolveNameToIp dnsNameToIp)
        {
            mTubeConfig = tubeConfig;
            mSocketServer = server;
            mDnsNameToIp = dnsNameToIp;
        }
        /// <summary>
        /// Passing true makes any connect or handshake failure propagate to the caller after the
        /// client is closed; a success is only stored, and no listen loop is started.
        /// </summary>
        internal void Connect(int connTimeoutMillisec)
        {
            TubeTcpClient controlConnection =
                CreateTubeControlConnection(
                    mTubeConfig, true, connTimeoutMillisec);

            HandleNewControlConnection(controlConnection);
        }
        /// <summary>
        /// The helper's return value can be ignored because HandleNewControlConnection already put
        /// the connection in mControlConnection, which ListenAndReconnect reads; this call returns
        /// only once the instance is stopped.
        /// </summary>
        internal void ConnectAndListen(int connTimeoutMillisec)
        {
            EstablishTubeControlConnectionWithRetries(
                mTubeConfig, connTimeoutMillisec);

            ListenAndReconnect(connTimeoutMillisec);
        }
        internal void ListenAndReconnect(
            int connTimeoutMillisec)
        {
            TubeTcpClient controlConnection;
            lock (mLock)
            {
                // The field is copied under the lock and then used without it; if nothing was
                // stored it is null, the main loop fails at once on it and the code goes on to
                // reconnect.
                controlConnection = mControlConnection;
            }

            while (!IsStopped)
            {
                ExecuteTubeControlMainLoop(
                    mSocketServer,
                    mTubeConfig,
                    controlConnection,
                    connTimeoutMillisec,
                    mDnsNameToIp);

                // if the loop ended because of Disconnect(), then return
                if (IsStopped)
                    return;

                // If the loop exited, it's because there's been an error
                // we need to regenerate the control connection
                CloseControlConnection(controlConnection);

                // The stop flag is checked after every blocking step (close, sleep), so a
                // Disconnect during one of them is seen before another connection is opened.
                if (IsStopped)
                    return;

                SleepRetryPeriod();

                if (IsStopped)
                    return;

                // If Disconnect happened during the retries, this returns null or an already
                // closed client, and the while condition then ends the loop.
                controlConnection = EstablishTubeControlConnectionWithRetries(
                    mTubeConfig, connTimeoutMillisec);
            }
        }
        TubeTcpClient EstablishTubeControlConnectionWithRetries(
            Codice.CM.Common.PlasticTubeConfiguration tubeConfig, int connTimeoutMillisec)
        {
            TubeTcpClient controlConnection = null;

            // The assignment sits inside the condition: creation is retried with a backoff sleep
            // between attempts until it succeeds or the instance is stopped; passing false makes
            // failures return null instead of throwing.
            while (!IsStopped && (controlConnection = CreateTubeControlConnection(
                tubeConfig, false, connTimeoutMillisec)) == null)
                SleepRetryPeriod();

            // A null result, which happens only when stopped, is ignored by
            // HandleNewControlConnection.
            HandleNewControlConnection(controlConnection);

            return controlConnection;
        }
        internal void Disconnect()
        {
            // The flag and the field change together under the lock, while the close runs outside
            // it.
            TubeTcpClient controlConnection = StopCurrentTubeConnection();

            CloseControlConnection(controlConnection);

            mLog.Info("Tube control connection manually closed.");
        }
        internal bool IsConnected()
        {
            lock (mLock)
            {
                // Connected means a client is stored and its SslStream has finished
                // authentication.
                return mControlConnection != null &&
                    mControlConnection.SslStream.IsAuthenticated;
            }
        }
        TubeTcpClient StopCurrentTubeConnection()
        {
            lock (mLock)
            {
                TubeTcpClient controlConnection = mControlConnection;

                mbIsStopped = true;
                mControlConnection = null;

                return controlConnection;
            }
        }
        void HandleNewControlConnection(TubeTcpClient controlConnection)
        {
            if (controlConnection == null)
                return;

            lock (mLock)
            {
                // If stopped, it means that Disconnect() happened before the
                //connection was re-established
                // we need to close it before returning
                if (mbIsStopped)
                {
                    // A connection finished after Disconnect is closed and dropped, so it never
                    // replaces the null that StopCurrentTubeConnection left in the field.
                    CloseControlConnection(controlConnection);
                    return;
                }

                // Resetting the count makes the next failure wait for the first, shortest entry of
                // the backoff table again.
                ResetRetryOnConnectionSuccess();

                mControlConnection = controlConnection;
            }
        }
        TubeTcpClient CreateTubeControlConnection(
            Codice.CM.Common.PlasticTubeConfiguration tubeConf,
            bool bThrowException, int connTimeoutMillisec)
        {
            CodeTimer codeTimer = new CodeTimer();
            TubeTcpClient tubeTcpClient = new TubeTcpClient();

            try
            {
                codeTimer.Start("socketConn");

                // The address comes from mDnsNameToIp, while the server name is also passed
                // alongside the port.
                tubeTcpClient.Connect(
                    mDnsNameToIp.Resolve(tubeConf.Server),
                    tubeConf.Port, tubeConf.Server, connTimeoutMillisec);

                codeTimer.Stop("socketConn");

                codeTimer.Start("handshake");
                // The handshake sends one packet with the user name and password, then reads a
                // type byte and a result packet; any unexpected reply throws.
                SendCreateControlConnectionRequest(
                    tubeTcpClient, tubeConf);

                ReadCreateControlConnectionResponse(tubeTcpClient, tubeConf.UserName);
                codeTimer.Stop("handshake");

                mLog.InfoFormat("Control connection established {0} ms. Socket conn: {1} ms. Handshake: {2} ms",
                    codeTimer.Get("socketConn") + codeTimer.Get("handshake"),
                    codeTimer.Get("socketConn"), codeTimer.Get("handshake"));

                return tubeTcpClient;
            }
            catch (Exception e)
            {
                LogException("Error establishing the Plastic Tube control connection", e);
                // On any failure the half-open client is closed before the exception is rethrown
                // or null is returned.
                tubeTcpClient.Close();

                if (bThrowException)
                    throw;

                return null;
            }
        }
        static void SendCreateControlConnectionRequest(
            TubeTcpClient controlConn,
            Codice.CM.Common.PlasticTubeConfiguration tubeConf)
        {
            CreateControlConnPacket packet = CreateControlConnPacket.Build(
                tubeConf.UserName, tubeConf.Password);

            packet.Write(controlConn.Writer);
        }
        static void ReadCreateControlConnectionResponse(
    TubeTcpClient controlConn, string userName)
        {
            // The first byte names the message type; anything other than CREATE_CONTROL_CONN_RESP
            // aborts before the packet body is read.
            TubeMessagesTypes messageType = (TubeMessagesTypes)
            controlConn.Reader.ReadByte();

            if (messageType != TubeMessagesTypes.CREATE_CONTROL_CONN_RESP)
            {
                throw new Exception(
                    string.Format(
                        "Cannot establish a Plastic Tube control connection. Unexpected messsage type: {0}",
                        messageType));
            }

            CreateControlConnResponsePacket resp = new CreateControlConnResponsePacket();
            resp.Read(controlConn.Reader);

            // A well-formed reply can still refuse the connection, and its ErrorMsg is carried
            // into the exception text.
            if (resp.Result != TubeResultStatus.OK)
            {
                throw new Exception(
                    string.Format(
                        "Cannot establish a Plastic Tube control connection. {0}",
                        resp.ErrorMsg));
            }

            mLog.InfoFormat("Control connection established for client {0}", userName);
        }
        static void SendKeepAliveControlConnectionRequest(
            TubeTcpClient controlConn)
        {
            KeepAliveControlConnPacket packet = KeepAliveControlConnPacket.Build();

            mLog.InfoFormat("Sending keepalive {0}", packet.Data);
            packet.Write(controlConn.Writer);
        }
        void SleepRetryPeriod()
        {
            if (IsStopped)
                return;

            // The delay depends on the sleeps since the last success: count 0 waits 500 ms, count
            // 2 waits 10000 ms, count 7 or more uses the last entry, 60000 ms. The count rises
            // after each sleep, and only a successful connection resets it.
            long retryCount = Interlocked.Read(ref mRetryCount);

            int[] backoffStrategy = new int[]
            {
                500,
                2 * 1000,
                10 * 1000,
                1*1000,
                30*1000,
                1*1000,
                1*60*1000
            };

            int retryPeriod = backoffStrategy[backoffStrategy.Length - 1];
            if (retryCount < backoffStrategy.Length)
                retryPeriod = backoffStrategy[retryCount];

            mLog.InfoFormat("Tube control connection waiting {0} ms before retrying. Retry {1}",
                retryPeriod, retryCount);

            Thread.Sleep(retryPeriod);

            Interlocked.Increment(ref mRetryCount);
        }
        void ResetRetryOnConnectionSuccess()
        {
            // Interlocked keeps the reset atomic with respect to the reads and increments made by
            // the retrying thread.
            Interlocked.Exchange(ref mRetryCount, 0);
        }
        static void ExecuteTubeControlMainLoop(
            IProcessTubeDataConnection socketServer,
            Codice.CM.Common.PlasticTubeConfiguration tubeConf,
            TubeTcpClient tubeTcpClient,
            int connTimeoutMillisec,
            DnsResolveNameToIp dnsNameToIp)
        {
            try
            {
                while (true)
                {
                    // Each wait lasts up to 30000 ms; a timeout is not an error, but it triggers a
                    // liveness check and a keep-alive so that an idle link still carries traffic.
                    TubeTcpClient.ReadResult readResult =
                        tubeTcpClient.Read0Bytes(30000);

                    if (readResult == TubeTcpClient.ReadResult.Timedout)
                    {
                        mLog.DebugFormat("Did not read anything in a while. Looping again");

                        if (!tubeTcpClient.IsSocketAlive())
                        {
                            mLog.InfoFormat("The tube control connection is not alive!");
                            return;
                        }

                        SendKeepAliveControlConnectionRequest(tubeTcpClient);
                        continue;
                    }

                    ClientCreateDataConnPacket dataConnPacket = ReadDataConnRequest(
                        tubeTcpClient.Reader);

                    // A null packet means reading the request failed, so the loop ends and the
                    // caller reconnects; a packet of the wrong type only moves on to the next
                    // read.
                    if (dataConnPacket == null)
                        break;

                    if (dataConnPacket.WrongRequestReceived)
                        continue;

                    System.Net.Sockets.Socket dataSocket =
                        AcceptTubeDataConnectionRequestWithRetries(
                            dataConnPacket.ConnectionId,
                            tubeConf,
                            connTimeoutMillisec,
                            dnsNameToIp);

                    // A data socket that still cannot be opened after the retries also ends the
                    // loop, which drops the control connection.
                    if (dataSocket == null)
                        break;

                    // The raw socket is passed to socketServer, and this loop keeps no reference
                    // to it.
                    socketServer.ProcessTubeDataConnection(dataSocket);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a keep-alive write or from socketServer, ends
                // the loop with only an error log; ListenAndReconnect then treats the return as a
                // broken connection unless the instance is stopped.
                mLog.ErrorFormat(
                    "ExecuteTubeControlMainLoop exiting with error: {0}",
                    e.Message);
            }
        }
        static ClientCreateDataConnPacket ReadDataConnRequest(
            System.IO.BinaryReader reader)
        {
            TubeMessagesTypes packetType;

            try
            {
                // Read failures such as end of stream become a null return instead of an
                // exception.
                packetType = (TubeMessagesTypes)reader.ReadByte();

                if (packetType != TubeMessagesTypes.CLIENT_CREATE_DATA_CONN)
                {
                    mLog.ErrorFormat("Control connection received a wrong command {0}",
                        packetType);

                    return ClientCreateDataConnPacket.WrongRequestReceivedPacket();
                }

                ClientCreateDataConnPacket packet = new ClientCreateDataConnPacket();
                packet.Read(reader);

                mLog.Debug("Data connection request received");

                return packet;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Error while reading a new connection request {0}",
                    e.Message);

                return null; // end of stream
            }
        }
        static System.Net.Sockets.Socket AcceptTubeDataConnectionRequestWithRetries(
            Guid connId,
            Codice.CM.Common.PlasticTubeConfiguration tubeConf,
            int connTimeoutMillisec,
            DnsResolveNameToIp dnsNameToIp)
        {
            // There are up to three attempts. A SocketException is logged and retried, with a 500
            // ms pause after the first and second failures only. Any other exception gives up at
            // once. Three socket failures in a row return null.
            int retry = 0;
            while (retry < 3)
            {
                try
                {
                    return AcceptTubeDataConnectionRequest(
                        connId, tubeConf, connTimeoutMillisec, dnsNameToIp);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    string message =
                        "Error accepting a data connection request. Socket exception: {0}. Error code: {1}";

                    if (retry < 2)
                        message += ". Retrying";

                    mLog.ErrorFormat(message, e.Message, e.SocketErrorCode);

                    if (retry < 2) // don't sleep on the last retry
                        Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat("Error accepting a data connection request {0}",
                        e.Message);

                    return null; // error
                }

                retry++;
            }

            return null; // error
        }
        static System.Net.Sockets.Socket AcceptTubeDataConnectionRequest(
            Guid connId,
            Codice.CM.Common.PlasticTubeConfiguration tubeConf,
            int connTimeoutMillisec,
            DnsResolveNameToIp dnsNameToIp)
        {
            CodeTimer codeTimer = new CodeTimer();

            codeTimer.Start("total");

            codeTimer.Start("socketConn");

            // The data socket goes to the same server and port as the control connection; the
            // request's connection id is sent back in the ack written below.
            ReusableTcpClient dataSocket = ReusableTcpClient.ConnectTo(
                dnsNameToIp.Resolve(tubeConf.Server),
                tubeConf.Port, tubeConf.Server, connTimeoutMillisec);

            dataSocket.Client.NoDelay = true;

            codeTimer.Stop("socketConn");

            // Passing false means closing ns leaves the socket open, so the finally block can
            // close both streams and still return a usable socket.
            System.Net.Sockets.NetworkStream ns = new System.Net.Sockets.NetworkStream(
                dataSocket.Client, false);

            // Passing false for leaveInnerStreamOpen means closing the SslStream also closes ns;
            // the server certificate is checked by TubeSslCertificateValidator.Validate.
            System.Net.Security.SslStream sslStream = new System.Net.Security.SslStream(
                ns, false,
                new System.Net.Security.RemoteCertificateValidationCallback(
                TubeSslCertificateValidator.Validate));

            Codice.CM.Common.Serialization.PlasticBinaryWriter writer = null;

            try
            {
                codeTimer.Start("sslAuth");

                // No client certificate is offered, and revocation is checked only when the server
                // name equals one fixed host name.
                sslStream.AuthenticateAsClient(
                    tubeConf.Server,
                    null, // client certificates
                    EnableSslProtocols.All,
                    tubeConf.Server == "relay.cloud.example"); // check revocation

                mLog.DebugFormat("Negotiated SSL connection using protocol {0}",
                    sslStream.SslProtocol);

                codeTimer.Stop("sslAuth");

                writer = new Codice.CM.Common.Serialization.PlasticBinaryWriter(sslStream);
                // The acknowledgement carries the request's connection id and this machine's host
                // name, written through the SSL stream.
                CreateDataConnAckPacket ack = CreateDataConnAckPacket.Build(
                    connId, PlasticPipe.Server.SafeGetHostName.Get());
                ack.Write(writer);
            }
            catch
            {
                // On failure the socket is closed here and the exception rethrown, so the retry
                // wrapper still sees SocketExceptions and no socket is left open.
                dataSocket.Close();
                throw;
            }
            finally
            {
                // The SSL layer is used only for authentication and the ack; the caller gets the
                // plain client socket, not any stream wrapped around it.
                ns.Close();
                sslStream.Close();

                if (writer != null && Codice.Utils.PlatformIdentifier.IsWindows())
                    writer.Close();
            }

            mLog.InfoFormat("Data connection request accepted {0} ms. Socket conn: {1} ms. SSL auth: {2} ms",
                codeTimer.Stop("total"), codeTimer.Get("socketConn"),
                codeTimer.Get("sslAuth"));

            return dataSocket.Client;
        }
        void CloseControlConnection(TubeTcpClient controlConnection)
        {
            // Handles null and swallows close errors, so any shutdown or failure path can call it
            // without further checks.
            if (controlConnection == null)
                return;

            try
            {
                controlConnection.Close();
                mLog.Info("Tube control connection closed.");
            }
            catch (Exception e)
            {
                LogException("Error closing the tube control connection", e);
            }
        }
        void LogException(string message, Exception e)
        {
            mLog.ErrorFormat("{0}: {1}", message, e.Message);
            // The error log gets only the message, and the stack trace goes to the debug level.
            mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, e.StackTrace);
        }
        bool IsStopped
        {
            get
            {
                // Reading under mLock makes a Disconnect on another thread visible to the threads
                // that run the loops.
                lock (mLock)
                {
                    return mbIsStopped;
                }
            }
        }
        Codice.CM.Common.PlasticTubeConfiguration mTubeConfig;
        DnsResolveNameToIp mDnsNameToIp;
        /// <summary>
        /// This callback is the only way accepted data sockets leave this class.
        /// </summary>
        internal interface IProcessTubeDataConnection
        {
            void ProcessTubeDataConnection(System.Net.Sockets.Socket socket);
        }
        /// <summary>
        /// One logger is shared by every instance and by the static helpers.
        /// </summary>
        static Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger("Tube");
        object mLock = new object();
        bool mbIsStopped = false;
        IProcessTubeDataConnection mSocketServer;
        TubeTcpClient mControlConnection;
        /// <summary>
        /// Counts backoff sleeps since the last successful connection and is accessed only through
        /// Interlocked.
        /// </summary>
        long mRetryCount = 0;
    }
}
