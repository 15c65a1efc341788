/*
 * Serves one client connection of the binary plastic protocol on the server: it waits for data on
 * the socket, then reads one method call on a worker thread, runs it and writes the response or a
 * serialized exception. BeginProcessMessages registers the connection and asks the network thread
 * to receive; MessageReceivedAsync then checks the socket and queues ProcessMethodCall on the
 * worker pool. On the first request ProcessMethodCall may run a TLS handshake, layers a buffered
 * stream, negotiates capabilities, reads the call context once and applies the allow and deny
 * checks. Every request then reads a method id, applies call context changes, runs the stub and
 * relaunches the receive. Closing goes through FinishConnectionOnlyIfIdle, which only raises a
 * flag while a call runs. Per-request traffic and timings are differences from snapshots taken
 * when the previous request ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Messages.Serialization;
using PlasticPipe.PlasticProtocol.Server.Stubs;
using PlasticPipe.Server;


namespace PlasticPipe.PlasticProtocol.Server
{
    /// <summary>
    /// One instance per client connection. It joins ConnectionFromClientList in each Begin or
    /// StartServerLoop entry point and leaves it in CloseConnection.
    /// </summary>
    public class ConnectionFromClient :
        ConnectionFromClientList.IConnection,
        PlasticPipe.Server.NetworkThread.IConnectionFromClient,
        PlasticPipe.Server.WorkerThreadPool.IConnectionFromClient
    {
        /// <summary>
        /// Maps a method to the stub that runs it. A null result makes the static FindStub throw
        /// MethodNotFoundException, which is then sent to the client as a version error.
        /// </summary>
        public interface IStubList
        {
            IStub FindStub(PlasticMethods method);
        }

        /// <summary>
        /// Consulted once per connection, on its first request, with the user from the call context
        /// (empty string when there are no credentials); true closes the connection.
        /// </summary>
        public interface IDenyAccessToUser
        {
            bool DenyAccessToUser(string user);
        }

        /// <summary>
        /// Consulted once per connection, on its first request, after the call context is read; the
        /// user and organization fall back to empty strings, and false closes the connection.
        /// </summary>
        public interface ICheckNetworkAllowList
        {
            bool Allowed(
                string clientAddress,
                string user,
                string organization);
        }

        /// <summary>
        /// Handed to the stub with each call. The stub calls Notify once it has read its request,
        /// so the next receive can start while the method still runs. The class also splits the
        /// call's time into deserialization time and processing time after the read.
        /// </summary>
        class ReadFinished : IStubReadFinished
        {
            ConnectionFromClient mConn;

            PlasticMethods mMethod;
            /// <summary>
            /// Stays null until Notify starts it; GetMsEllapsedSinceReadFinished returns 0 in that
            /// case.
            /// </summary>
            Stopwatch mTimeAfterRead;

            long mDeserializationTime;
            /// <summary>
            /// Set only at the end of Notify, so EnsureLaunchReceiveAsync starts a receive itself
            /// only when the stub did not call Notify.
            /// </summary>
            bool mbLaunchReceiveAsyncDone = false;
            /// <summary>
            /// Starts when the instance is built, so deserialization time runs from construction to
            /// Notify.
            /// </summary>
            Stopwatch mReadStopwatch = Stopwatch.StartNew();
            /// <summary>
            /// The socket's cumulative read time at construction; CalculateDeserializationTime
            /// subtracts the growth since then so that waiting on the network is not counted as
            /// deserialization. It stays 0 without a socket.
            /// </summary>
            long mSocketReadTimeAtStart = 0;

            internal ReadFinished(
                ConnectionFromClient conn,
                PlasticMethods method)
            {
                mConn = conn;
                mMethod = method;
                if (mConn.mSocket != null)
                    mSocketReadTimeAtStart = mConn.mSocket.GetReadTime();
            }

            internal void EnsureLaunchReceiveAsync()
            {
                if (mbLaunchReceiveAsyncDone)
                    return;

                mConn.LaunchReceiveAsync();
            }

            /// <summary>
            /// Stops the stopwatch, so the value runs from Notify to the first call here.
            /// ProcessMethodCall calls it right after the stub returns, which gives the method's
            /// processing time after the read.
            /// </summary>
            internal long GetMsEllapsedSinceReadFinished()
            {
                if (mTimeAfterRead == null)
                    return 0;

                mTimeAfterRead.Stop();
                return mTimeAfterRead.ElapsedMilliseconds;
            }

            internal long GetDeserializationTime()
            {
                return mDeserializationTime;
            }

            /// <summary>
            /// Runs in this order: timing, freeing the read buffer, marking the call as running,
            /// per-call authentication. Relaunching the receive sits in finally, so a failing
            /// authentication still leaves the connection listening.
            /// </summary>
            void IStubReadFinished.Notify()
            {
                mTimeAfterRead = Stopwatch.StartNew();
                mReadStopwatch.Stop();

                mDeserializationTime = CalculateDeserializationTime(
                    mConn, mReadStopwatch, mSocketReadTimeAtStart);

                // Ensure the buffer has been freed after the read
                BufferedStreamBufferAlloc.EnsureFree(mConn.mReader.GetInnerStream());

                // Picks up the call entry that ProcessMethodCall registered on this thread with
                // CallLog.RegisterMethodCallOnCurrentThread.
                PlasticMethodCall methodCall;
                CallLog.TryGetMethodCallRegisteredOnCurrentThread(out methodCall);
                methodCall.SetStatus(PlasticMethodCall.Status.Run);

                try
                {
                    // Skipped in unit testing; when AuthPerCall.RunPlasticProto returns true the
                    // call is marked as authenticated.
                    if (!mConn.mUnitTesting && AuthPerCall.RunPlasticProto(mMethod, methodCall))
                        methodCall.SetAsAuthenticated();
                }
                finally
                {
                    // Only queues the receive on the network thread. A new request that arrives
                    // while this method still runs reaches ProcessMethodCall and waits there on
                    // lock(this), so calls on one connection run one after another.
                    mConn.LaunchReceiveAsync();

                    if (mConn.mNotifyReadFinishedForTesting != null)
                        mConn.mNotifyReadFinishedForTesting.Notify();

                    mbLaunchReceiveAsyncDone = true;
                }
            }

            /// <summary>
            /// Wall time from construction to Notify minus the socket read time in the same span.
            /// Example: the stopwatch shows 50 ms and the socket read time went from 200 to 230, so
            /// the result is 50 - 30 = 20 ms.
            /// </summary>
            static long CalculateDeserializationTime(
                ConnectionFromClient conn,
                Stopwatch readStopwatch,
                long socketReadTimeAtStart)
            {
                long socketReadTime = 0;
                if (conn.mSocket != null)
                    socketReadTime = conn.mSocket.GetReadTime() - socketReadTimeAtStart;

                return readStopwatch.ElapsedMilliseconds - socketReadTime;
            }
        }

        /// <summary>
        /// Non-null while the connection has not negotiated yet. NegotiateCapabilities sets it to
        /// null whatever happens, and FirstRequest also needs it to be non-null. Msg holds the
        /// client's capabilities message once it has been read.
        /// </summary>
        class CapabilityNegotiationData
        {
            internal StreamStack St;
            internal X509Certificate Cert;
            internal ClientCapabilitiesMessage Msg;
            internal CapabilityNegotiation.IEnforceSslForClient EnforceSsl;
        }
        /// <summary>
        /// A snapshot of cumulative byte and time counters, taken at the end of each request so the
        /// next request can report only its own share.
        /// </summary>
        struct Traffic
        {
            internal long RecvBytes;
            internal long SentBytes;
            internal long RecvTime;
            internal long SentTime;

            internal void Set(long recv, long sent, long recvTime, long sentTime)
            {
                RecvBytes = recv;
                SentBytes = sent;
                RecvTime = recvTime;
                SentTime = sentTime;
            }
        }

        /// <summary>
        /// Production entry point: it uses the current protocol version and passes a null context
        /// creator, so the default CallCtxMessageObjCreator from the field initializer is kept.
        /// </summary>
        public static ConnectionFromClient Create(
            IServerSideSocket socket,
            IStubList stubList,
            bool bIsTubeConnection,
            FlexibleBufferPool lz4BufferPool,
            ICheckNetworkAllowList checkNetworkAllowList,
            IDenyAccessToUser denyAccessToUser)
        {
            return new ConnectionFromClient(
                CURRENT_PROTOCOL_VERSION,
                socket, stubList, null, bIsTubeConnection,
                lz4BufferPool, checkNetworkAllowList, denyAccessToUser);
        }

        /// <summary>
        /// Passes a null context creator on, so the default creator is kept.
        /// </summary>
        public static ConnectionFromClient CreateForTesting(
            byte protocolVersion,
            IStubList stubList,
            FlexibleBufferPool lz4BufferPool)
        {
            return CreateForTesting(protocolVersion, stubList, null, lz4BufferPool);
        }

        /// <summary>
        /// mUnitTesting turns off LaunchReceiveAsync and per-call authentication, makes
        /// EnqueueWorkInThreadPool run the call synchronously, and makes client and local addresses
        /// fixed strings. The outer catch of ProcessMethodCall also rethrows.
        /// </summary>
        public static ConnectionFromClient CreateForTesting(
            byte protocolVersion,
            IStubList stubList,
            ICallCtxMsgObjCreator ctxMsgCreator,
            FlexibleBufferPool lz4BufferPool)
        {
            ConnectionFromClient result = new ConnectionFromClient(
                protocolVersion,
                null, stubList, ctxMsgCreator,
                false, lz4BufferPool, null, null);

            result.mUnitTesting = true;

            if (ctxMsgCreator != null)
                result.mCtxMsgCreator = ctxMsgCreator;

            return result;
        }

        /// <summary>
        /// The given notifier is called from ReadFinished.Notify after the receive relaunch, so a
        /// test can tell when a stub finished reading. No LZ4 buffer pool is passed.
        /// </summary>
        public static ConnectionFromClient CreateForTestingWithReadFinished(
            byte protocolVersion,
            IStubList stubList,
            IStubReadFinished notifyReadFinished)
        {
            ConnectionFromClient result = CreateForTesting(protocolVersion, stubList, null, null);

            result.mNotifyReadFinishedForTesting = notifyReadFinished;

            return result;
        }

        /// <summary>
        /// Private; the static Create methods decide which fields are for testing.
        /// </summary>
        ConnectionFromClient(
            byte protocolVersion,
            IServerSideSocket socket,
            IStubList stubList,
            ICallCtxMsgObjCreator ctxMsgCreator,
            bool bIsTubeConnection,
            FlexibleBufferPool lz4BufferPool,
            ICheckNetworkAllowList checkNetworkAllowList,
            IDenyAccessToUser denyAccessToUser)
        {
            mProtocolVersion = protocolVersion;
            mSocket = socket;

            // Without a socket the id comes from a static counter that is increased atomically, so
            // connections created concurrently in tests get distinct ids.
            if (mSocket == null)
                mConnectionId = Interlocked.Increment(ref mTestingConnectionCount);
            else
                mConnectionId = mSocket.GetSocketId();

            mStubList = stubList;
            mbIsTubeCall = bIsTubeConnection;

            // Without a creator the field initializer's CallCtxMessageObjCreator stays.
            if (ctxMsgCreator != null)
                mCtxMsgCreator = ctxMsgCreator;

            mLz4BufferPool = lz4BufferPool;
            // The status timestamp starts at creation; mCurrentStatus keeps the enum's default
            // value until the first SetStatus.
            mUtcDateCreated = DateTime.UtcNow;
            mUtcDateCurrentStatus = mUtcDateCreated;
            mCheckNetworkAllowList = checkNetworkAllowList;
            mDenyAccessToUser = denyAccessToUser;
        }

        /// <summary>
        /// Prepares the first request: the certificate and the raw network stream are kept for
        /// AuthenticateConnection and CreateReaderAndWriter. mReader and mWriter stay null, which
        /// is how FirstRequest recognizes the first request. Nothing is read here.
        /// </summary>
        public void BeginProcessMessages(X509Certificate cert)
        {
            ConnectionFromClientList.Add(this);

            StreamStack st = mSocket.CreateNetworkStream();

            mCapabilityNegotiationData = new CapabilityNegotiationData();
            mCapabilityNegotiationData.Cert = cert;
            mCapabilityNegotiationData.St = st;

            // first method invocation
            LaunchReceiveAsync();
        }

        /// <summary>
        /// Runs one call synchronously on the caller's thread with the given reader and writer. A
        /// non-null mReader makes FirstRequest false, so no TLS handshake and no buffered layer are
        /// set up. Negotiation data, with no stream or certificate, is recreated and the call
        /// context reset only on first use or when bRestartNegotiation is true.
        /// </summary>
        public void BeginProcessMessagesFromTesting(
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer,
            bool bRestartNegotiation)
        {
            ConnectionFromClientList.Add(this);

            if (mReader == null || bRestartNegotiation)
            {
                mCapabilityNegotiationData = new CapabilityNegotiationData();
                mInitialCmCallContext = null;
            }

            mReader = reader;
            mWriter = writer;

            ProcessMethodCall();
        }

        /// <summary>
        /// A stream other than the previous one starts a new session: a new reader and writer,
        /// fresh negotiation data with the certificate and SSL policy, and a cleared call context.
        /// The same stream continues the session. Since mReader is set, AuthenticateConnection does
        /// not run here.
        /// </summary>
        public void BeginProcessMessagesFromTesting(
            StreamStack st,
            X509Certificate cert,
            CapabilityNegotiation.IEnforceSslForClient enforceSsl)
        {
            ConnectionFromClientList.Add(this);

            if (mPreviousTestStream != st)
            {
                mReader = new PlasticBinaryReader(st);
                mWriter = new PlasticBinaryWriter(st);
                mCapabilityNegotiationData = new CapabilityNegotiationData();
                mCapabilityNegotiationData.St = st;
                mCapabilityNegotiationData.Cert = cert;
                mCapabilityNegotiationData.EnforceSsl = enforceSsl;
                mInitialCmCallContext = null;
            }

            mPreviousTestStream = st;

            ProcessMethodCall();
        }

        /// <summary>
        /// The same setup as the overload above, then processes calls in an endless loop. The loop
        /// ends only when ProcessMethodCall throws, which in unit-testing mode happens when the
        /// outer catch rethrows after closing.
        /// </summary>
        public void StartServerLoopForTesting(
            StreamStack st, X509Certificate cert,
            CapabilityNegotiation.IEnforceSslForClient enforceSsl)
        {
            ConnectionFromClientList.Add(this);

            if (mPreviousTestStream != st)
            {
                mReader = new PlasticBinaryReader(st);
                mWriter = new PlasticBinaryWriter(st);
                mCapabilityNegotiationData = new CapabilityNegotiationData();
                mCapabilityNegotiationData.St = st;
                mCapabilityNegotiationData.Cert = cert;
                mCapabilityNegotiationData.EnforceSsl = enforceSsl;
                mInitialCmCallContext = null;
            }

            mPreviousTestStream = st;

            while (true)
            {
                ProcessMethodCall();
            }
        }

        /// <summary>
        /// Recorded for every later call through CallLog.StartMethodNoNameYet.
        /// </summary>
        internal void PortIsListeningLocallyOnly()
        {
            mbPortIsListeningLocallyOnly = true;
        }

        /// <summary>
        /// reader, writer and protocolVersion are passed by ref because
        /// CapabilityNegotiation.Negotiate may replace them. bIsWriteMethodRetry is false unless
        /// the negotiation sets it.
        /// </summary>
        static void NegotiateCapabilities(
            ref PlasticBinaryReader reader, ref PlasticBinaryWriter writer,
            FlexibleBufferPool lz4BufferPool, string clientAddress,
            ref CapabilityNegotiationData capabilityNegotiationData,
            ref byte protocolVersion, out bool bIsWriteMethodRetry)
        {
            bIsWriteMethodRetry = false;
            // Null means negotiation already ran on this connection.
            if (capabilityNegotiationData == null)
                return;

            try
            {
                // Reuses a message that was already read. Otherwise the client's capabilities
                // message is read as the first thing in the stream.
                if (capabilityNegotiationData.Msg == null)
                    capabilityNegotiationData.Msg = ClientCapabilitiesMessage.CreateForServer.FromReader(reader);

                CapabilityNegotiation.Negotiate(
                    capabilityNegotiationData.St,
                    ref reader,
                    ref writer,
                    capabilityNegotiationData.Msg,
                    lz4BufferPool,
                    clientAddress,
                    capabilityNegotiationData.Cert,
                    capabilityNegotiationData.EnforceSsl,
                    ref protocolVersion,
                    out bIsWriteMethodRetry);
            }
            finally
            {
                // Cleared even when negotiation throws, so it is attempted at most once per
                // connection; a failure reaches the outer catch of ProcessMethodCall and closes
                // the connection.
                capabilityNegotiationData = null;
            }
        }

        /// <summary>
        /// Reads the call context once per connection; later calls return true at once and use the
        /// stored one. On a version mismatch it answers with an exception, drops the rest of the
        /// request, clears the context and returns false so the next request sends it again. Any
        /// other error is logged and rethrown.
        /// </summary>
        static bool ProcessCallContext(
            long connectionId,
            byte procotolVersion,
            PlasticBinaryReader reader, PlasticBinaryWriter writer,
            ICallCtxMsgObjCreator ctxMsgCreator,
            ref ICmCallContextMessage initialCmCallContext)
        {
            if (initialCmCallContext != null)
                return true; // already processed

            // The caller's creator decides the concrete message type, which lets tests use their
            // own.
            initialCmCallContext = ctxMsgCreator.CreateCtxMsg();

            // The count before the context is read, so InputDiscarder.DiscardPending can work out
            // how much of the rejected request is left to drop.
            int bytesRead = reader.GetReadBytes();

            try
            {
                initialCmCallContext.Deserialize(reader);
            }
            catch (Exception ex)
            {
                // Cleared before logging, because the worker thread may still carry values from an
                // earlier call.
                LogManager.SetThreadContextProperty("ClientMachine", string.Empty);
                LogManager.SetThreadContextProperty("TransactionID", string.Empty);
                LogManager.SetThreadContextProperty("UserId", string.Empty);

                if (!IsVersionException(ex))
                {
                    mLog.ErrorFormat(
                        "conn {0,4}. Error deserializing CmCallContext. {1}", connectionId, ex.Message);
                    throw;
                }

                // When even the error response can't be written, the original exception is
                // rethrown and the outer catch closes the connection.
                if (!SendExceptionResponse(
                    connectionId, procotolVersion, ex, writer, "CallContext version mismatch"))
                    throw;

                InputDiscarder.DiscardPending(reader, bytesRead);

                // Cleared so the next request on this connection reads the context again.
                initialCmCallContext = null;
                return false;
            }

            LogManager.SetThreadContextProperty("ClientMachine", initialCmCallContext.MachineName);
            LogManager.SetThreadContextProperty("TransactionID", initialCmCallContext.CurrentTransaction.ToString());

            // Used in logs and thread properties when the client sent no credentials.
            string userId = "UNKNOWN";
            string userMode = "UNKNOWN";

            if (initialCmCallContext.UserCredentials != null)
            {
                userId = initialCmCallContext.UserCredentials.User.Data;
                userMode = initialCmCallContext.UserCredentials.Mode.ToString();
            }

            LogManager.SetThreadContextProperty("UserId", userId);

            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.UserCredentials.Mode {1}",
                connectionId,
                userMode);
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.UserCredentials.User.Data {1}",
                connectionId,
                userId);
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.Organization {1}",
                connectionId,
                initialCmCallContext.Organization);
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.MachineName {1}",
                connectionId,
                initialCmCallContext.MachineName);
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.SecurityCtx {1}",
                connectionId,
                initialCmCallContext.SecurityCtx.ToString());
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.CurrentTransaction {1}",
                connectionId,
                initialCmCallContext.CurrentTransaction.ToString());
            mLog.DebugFormat(
                "conn {0,4}. mInitialCmCallContext.Version {1}",
                connectionId,
                initialCmCallContext.Version);

            return true;
        }

        /// <summary>
        /// Completion callback of BeginReceive into mSmallBuffer. It does not parse the request: on
        /// success it only hands the connection to the worker pool, where ProcessMethodCall reads
        /// the request through mReader. Every failure path closes through
        /// FinishConnectionOnlyIfIdle.
        /// </summary>
        void MessageReceivedAsync(IAsyncResult ar)
        {
            // Stops the timer that ReceiveAsync started, so GetMsecWaitingInBeginReceive measures
            // only the wait for data.
            mTimeBeginReceive.Leave();

            LogInit.InitLogForReceiveAsyncThread();

            // mAwaked is static, so the log shows how many callbacks across all connections are
            // running; the finally block decrements it on every path.
            Interlocked.Increment(ref mAwaked);
            mLog.DebugFormat("conn {0,4}. awaked. total {1}", mConnectionId, mAwaked);

            SocketError error;
            try
            {
                mSocket.EndReceive(ar, out error);

                // Another path has already closed the connection, so nothing is queued.
                if (mbIsFinished)
                    return;
  
                if (error != SocketError.Success)
                {
                    mLog.DebugFormat("conn {0,4}. Finished. {1}", mConnectionId, error);
                    FinishConnectionOnlyIfIdle(this);
                    return;
                }

                // The cast is needed because IsAlive is an explicit interface implementation; a
                // socket that is no longer alive is treated as closed by the client.
                if (!((WorkerThreadPool.IConnectionFromClient)this).IsAlive())
                {
                    mLog.DebugFormat("conn {0,4}. Closed.", mConnectionId);
                    FinishConnectionOnlyIfIdle(this);
                    return;
                }

                EnqueueWorkInThreadPool();
            }
            catch (Exception ex)
            {
                mLog.InfoFormat("conn {0,4}. {1}", mConnectionId, ex.Message);
                FinishConnectionOnlyIfIdle(this);
            }
            finally
            {
                Interlocked.Decrement(ref mAwaked);
            }
        }

        /// <summary>
        /// Runs one full request under lock(this), so calls on a connection never overlap.
        /// mbIsProcessMethodRunning is set inside the lock so FinishConnectionOnlyIfIdle defers
        /// closing to the checks of mbForceCloseConnectionOnProcessMethod below instead of closing
        /// streams that are in use.
        /// </summary>
        void ProcessMethodCall()
        {
            mTimeBeginReceive.EnterMethod();
            // Set before the lock is taken, so a call waiting for the lock already shows as
            // Active; the outer finally switches it back to Waiting.
            SetStatus(ConnectionFromClientList.Status.Active);

            lock (this)
            {
                mbIsProcessMethodRunning = true;

                try
                {
                    if (mbIsFinished)
                        return;
   
                    // A close requested while an earlier call was running is carried out here.
                    if (mbForceCloseConnectionOnProcessMethod)
                    {
                        CloseConnection();
                        return;
                    }

                    Stopwatch stTotal = Stopwatch.StartNew();
                    // TickCount difference in ms since EnqueueWorkInThreadPool, e.g. enqueued at
                    // 1000 and started at 1250 gives 250 ms waiting in the pool.
                    int enqueuedMethodDuration = Environment.TickCount - mEnqueuedTimeStamp;

                    Interlocked.Increment(ref mRequestCount);

                    ReadFinished onReadFinished = null;
                    PlasticMethodCall methodCall = null;

                    try
                    {
                        IPAddress clientIp = GetClientIp();
                        // The call log entry is opened before the method is known;
                        // methodCall.Complete gives it its method later.
                        methodCall = CallLog.StartMethodNoNameYet(
                            "plastic",
                            GetClientAddress(clientIp), clientIp,
                            mbIsTubeCall, mbPortIsListeningLocallyOnly,
                            false, false, PlasticMethodCall.Status.Proto);
                        CallLog.RegisterMethodCallOnCurrentThread(methodCall);

                        // True only on a production connection before any reader exists:
                        // BeginProcessMessages sets negotiation data and leaves mReader and
                        // mWriter null.
                        bool bIsFirstRequest = FirstRequest(
                            mReader, mWriter, mCapabilityNegotiationData);

                        // special case for the first request
                        if (bIsFirstRequest)
                        {
                            // The TLS handshake, when there is a certificate, must run before
                            // CreateReaderAndWriter so the buffered layer sits on top of the
                            // SslStream and the reader and writer go through both.
                            AuthenticateConnection(
                                mCapabilityNegotiationData, this, methodCall);

                            CreateReaderAndWriter(
                                mCapabilityNegotiationData.St,
                                out mReader, out mWriter);
                        }

                        // The buffer is allocated per request; ReadFinished.Notify and the finally
                        // block below call EnsureFree on it.
                        BufferedStreamBufferAlloc.EnsureAlloc(mReader.GetInnerStream());

                        // Records the TLS protocol only when an SslStream is in the reader's
                        // stack.
                        SetSslInCallLog(mReader, methodCall);

                        bool bIsWriteMethodRetry = false;
                        if (mCapabilityNegotiationData != null)
                        {
                            // Runs on the first request only, because NegotiateCapabilities clears
                            // the data; it may replace mReader, mWriter and mProtocolVersion.
                            NegotiateCapabilities(
                                ref mReader, ref mWriter,
                                mLz4BufferPool, GetClientAddress(GetClientIp()),
                                ref mCapabilityNegotiationData,
                                ref mProtocolVersion,
                                out bIsWriteMethodRetry);
                        }

                        // Taken after negotiation and before the call context, so a version error
                        // can drop the rest of this request.
                        int bytesRead = mReader.GetReadBytes();

                        // False means a call context version mismatch was already answered; the
                        // request is over and the connection goes back to waiting.
                        if (!ProcessCallContext(
                            mConnectionId, mProtocolVersion,
                            mReader, mWriter, mCtxMsgCreator, ref mInitialCmCallContext))
                        {
                            LaunchReceiveAsync();
                            return;
                        }

                        CallLog.SetCallerInfo(methodCall, mInitialCmCallContext);

                        // The allow and deny checks need the user and organization, so they run
                        // only after the first call context has been read.
                        if (bIsFirstRequest)
                        {
                            string clientAddress = GetClientAddress(GetClientIp());
                            string organization = GetOrganizationToCheckAllowed(mInitialCmCallContext);
                            string user = GetUserToCheckAllowed(mInitialCmCallContext);

                            if (mCheckNetworkAllowList != null)
                            {
                                if (!mCheckNetworkAllowList.Allowed(clientAddress, user, organization))
                                {
                                    mLog.InfoFormat(
                                        "conn {0,4} is not allowed according to the allow list rules " +
                                        "(user:{1}, org:{2}, clientAddress:{3}). Closing connection.",
                                        mConnectionId, user, organization, clientAddress);
                                    CloseConnection();
                                    return;
                                }
                            }

                            if (mDenyAccessToUser != null)
                            {
                                if (mDenyAccessToUser.DenyAccessToUser(user))
                                {
                                    mLog.InfoFormat(
                                        "conn {0,4} is not allowed for user (user:{1}, clientAddress:{2}). Closing connection.",
                                        mConnectionId, user, clientAddress);
                                    CloseConnection();
                                    return;
                                }
                            }
                        }

                        ServerSideSocket serverSideSocket = null;
                        if (mSocket != null)
                        {
                            if (mSocket is ServerSideSocket)
                                serverSideSocket = mSocket as ServerSideSocket;
                        }

                        // Built before the ChangeInCallContext loop so onReadFinished is not null
                        // even if that loop throws; the answered error then still reaches
                        // EnsureLaunchReceiveAsync further down and the connection keeps
                        // listening.
                        PlasticMethods plasticMethod = ReadMethod(mReader, mProtocolVersion);
                        onReadFinished = new ReadFinished(this, plasticMethod);

                        bool bProceedWithWrite;

                        try
                        {
                            // Context change messages come before the method id. Each one updates
                            // the stored context and the call log's caller info, and a further id
                            // is read until a real method appears.
                            while (plasticMethod == PlasticMethods.ChangeInCallContext)
                            {
                                ReceiveChangeInCallContext(mReader, mInitialCmCallContext);
                                CallLog.SetCallerInfo(methodCall, mInitialCmCallContext);
                                plasticMethod = ReadMethod(mReader, mProtocolVersion);
                            }

                            // Copies the stored context into CmCallContext.Current for the stub;
                            // the finally below cleans it.
                            InitializeCallContextFromCallContextMsg(mInitialCmCallContext);
                            methodCall.Complete(
                                plasticMethod, GetClientVersion(mInitialCmCallContext), bIsWriteMethodRetry);
                            methodCall.SetStatus(PlasticMethodCall.Status.Read);

                            // Built again so the deserialization timers start after the context
                            // changes and the method id have been read, and so it carries the
                            // final method.
                            onReadFinished = new ReadFinished(this, plasticMethod);

                            // A close requested while the context was read stops the call before
                            // the stub runs.
                            if (mbForceCloseConnectionOnProcessMethod)
                            {
                                CloseConnection();
                                return;
                            }

                            // The stub reads its own arguments from mReader and should call
                            // onReadFinished.Notify once done reading, which relaunches the
                            // receive.
                            INetworkMessage res = RunMethodCall(
                                plasticMethod, mReader,
                                FindStub(plasticMethod, mProtocolVersion, mStubList),
                                onReadFinished);

                            methodCall.AddMethodProcessTime(
                                (int)onReadFinished.GetMsEllapsedSinceReadFinished());
                            methodCall.SetStatus(PlasticMethodCall.Status.Send);

                            // Allocated again because Notify freed the buffer after the read and
                            // the response still has to be written.
                            BufferedStreamBufferAlloc.EnsureAlloc(mReader.GetInnerStream());

                            // False when a close was requested or the response could not be
                            // written; either way the connection is closed below.
                            bProceedWithWrite = !mbForceCloseConnectionOnProcessMethod &&
                                SendSuccessfulResponse(res, mWriter, plasticMethod, methodCall);
                        }
                        catch (Exception ex)
                        {
                            mLog.ErrorFormat(
                                "conn {0,4}. Error in ProcessMethodCall for method {1}. {2}",
                                mConnectionId, plasticMethod.ToString(), ex.Message);
                            mLog.Debug(ex.StackTrace);

                            // The exception is serialized back to the client; bProceedWithWrite is
                            // false if even that fails.
                            bProceedWithWrite = SendExceptionResponse(
                                mConnectionId, mProtocolVersion, ex, mWriter, plasticMethod.ToString());

                            methodCall.SetError(ex);

                            // After a socket timeout or an organization migration the connection
                            // is closed, even when the error response went out.
                            if (IsTimeoutException(ex) || ex is Codice.CM.Common.CmOrganizationMigratedException)
                            {
                                bProceedWithWrite = false;
                            }

                            // Unit tests return here without closing, so the connection stays open
                            // for the test.
                            if (mUnitTesting && ex is CmOrganizationMigratedException)
                                return;

                            // A version error can leave part of the request unread. The rest is
                            // dropped so the next request starts at a message boundary, and over
                            // SSL the connection is closed instead of continuing.
                            if (bProceedWithWrite && IsVersionException(ex))
                            {
                                if (StreamStack.ContainsSslStream(mReader))
                                {
                                    // if there's an SSL occurred SslException
                                    // no way to introduce "garbage" in the stream
                                    // because we don't know the framing within the
                                    // certificate
                                    bProceedWithWrite = false;
                                }

                                InputDiscarder.DiscardPending(mReader, bytesRead);
                            }
                        }
                        finally
                        {
                            // Runs on every path, so nothing from this call's context and
                            // credentials stays in CmCallContext.Current for later calls.
                            CmCallContext.Current.Clean();
                            CmCallContext.Current.SetCredentials(null);
                        }

                        if (!bProceedWithWrite || mbForceCloseConnectionOnProcessMethod)
                        {
                            mLog.InfoFormat(
                                "conn {0,4} will not continue listening ",
                                mConnectionId);
                            CloseConnection();
                            return;
                        }

                        if (onReadFinished != null)
                        {
                            // Here if the invoked method (duplex) didn't invoke
                            // the callback IStubReadFinished.Notify
                            onReadFinished.EnsureLaunchReceiveAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached for failures outside the stub call: the TLS handshake,
                        // negotiation, the context read, the allow and deny checks or reading the
                        // method id. The connection is closed.
                        mLog.InfoFormat(
                            "conn {0,4}. {1}",
                            mConnectionId, ex.Message);
                        CloseConnection();

                        if (methodCall != null)
                            methodCall.SetError(ex);

                        // Tests close the writer's stream and rethrow so the failure reaches them;
                        // this is also what ends StartServerLoopForTesting.
                        if (mUnitTesting)
                        {
                            mWriter.GetInnerStream().Close();
                            throw;
                        }
                    }
                    finally
                    {
                        // Ensure the outgoing write buffer has been freed
                        if (mReader != null)
                            BufferedStreamBufferAlloc.EnsureFree(mReader.GetInnerStream());

                        // Per-request traffic, taken as differences against the snapshots made at
                        // the end of the previous request.
                        long readBytes;
                        long writtenBytes;
                        long readTime;
                        long writeTime;
                        CalculateTraffic(out readBytes, out writtenBytes, out readTime, out writeTime);

                        long compressTime = 0;
                        long uncompressTime = 0;
                        if (mWriter != null)
                            GetLz4Times.FromWriter(mWriter, out compressTime, out uncompressTime);

                        // The LZ4 times are cumulative on the writer, e.g. compression now at 120
                        // ms with 100 ms saved at request start gives 20 ms for this request.
                        long deltaCompressTime = compressTime - mCompressTimeAtRequestStart;
                        long deltaUncompressTime = uncompressTime - mUncompressTimeAtRequestStart;

                        if (methodCall != null)
                            methodCall.AddCompressTime((int)(deltaCompressTime + deltaUncompressTime));

                        mCompressTimeAtRequestStart = compressTime;
                        mUncompressTimeAtRequestStart = uncompressTime;

                        // Decompression happens while the stub reads, so it is taken out of the
                        // deserialization time: e.g. 30 ms measured minus 8 ms of decompression is
                        // logged as 22 ms.
                        if (onReadFinished != null)
                        {
                            methodCall.AddDeserializationTime((int)(
                                onReadFinished.GetDeserializationTime() - deltaUncompressTime));
                        }

                        stTotal.Stop();
                        CallLog.EndMethod(
                            methodCall, mConnectionId, readBytes, readTime, writtenBytes, writeTime,
                            stTotal.ElapsedMilliseconds, enqueuedMethodDuration);
                        CallLog.UnregisterMethodCallFromCurrentThread();

                        if (mReader != null && mWriter != null)
                        {
                            // The reader-based snapshot that CalculateTraffic uses when there is
                            // no socket; its time fields are left at 0.
                            mReaderTrafficAtRequestStart.Set(
                                mReader.GetReadBytes(), mWriter.GetWrittenBytes(), 0, 0);
                        }

                        TransferStats.AddReceived(readBytes);
                        TransferStats.AddSent(writtenBytes);

                        // Socket snapshot for the next request, with bytes and cumulative read and
                        // write times.
                        if (mSocket != null)
                            mSocketTrafficAtRequestStart.Set(
                                mSocket.GetReadBytes(),
                                mSocket.GetWrittenBytes(),
                                mSocket.GetReadTime(),
                                mSocket.GetWriteTime());

                        mTimeBeginReceive.LeaveMethod();
                    }
                }
                finally
                {
                    // Cleared last, after everything above, so a close requested during the call
                    // was either already carried out or can now go straight to CloseConnection.
                    mbIsProcessMethodRunning = false;

                    SetStatus(ConnectionFromClientList.Status.Waiting);
                }
            }
        }

        /// <summary>
        /// With protocol version above 0 the method id is a 16-bit value. Version 0 sends one byte,
        /// mapped through ConvertPlasticMethods; a byte without a mapping throws
        /// MethodNotFoundException, which is handled as a version error.
        /// </summary>
        static PlasticMethods ReadMethod(
            PlasticBinaryReader reader, byte protocolVersion)
        {
            if (protocolVersion > 0)
                return (PlasticMethods)reader.ReadUInt16();

            PlasticMethodsVersion0 version0method = (PlasticMethodsVersion0)reader.ReadByte();
            PlasticMethods method;
            if (ConvertPlasticMethods.TryFromVersion0(version0method, out method))
                return method;

            throw new MethodVersion.MethodNotFoundException((byte)version0method);
        }

        /// <summary>
        /// 0 when no call context exists.
        /// </summary>
        static short GetClientVersion(ICmCallContextMessage initialCmCallContext)
        {
            if (initialCmCallContext == null)
                return 0;

            return initialCmCallContext.FullVersion;
        }

        /// <summary>
        /// RunBefore and RunAfter surround each stub call; RunAfter runs even when the stub throws.
        /// </summary>
        INetworkMessage RunMethodCall(
            PlasticMethods method, PlasticBinaryReader reader,
            IStub stub, ReadFinished onReadFinished)
        {
            BeforeAfterInvokeMethod.RunBefore();

            try
            {
                return stub.ProcessMessage(method, reader, onReadFinished);
            }
            finally
            {
                BeforeAfterInvokeMethod.RunAfter();
            }
        }

        /// <summary>
        /// Uses the socket's cumulative counters when there is a socket, e.g. 5000 bytes read minus
        /// 4200 at request start gives 800. Without one, reader and writer byte counts are used and
        /// both times are 0.
        /// </summary>
        void CalculateTraffic(
            out long readBytes, out long writtenBytes,
            out long readTime, out long writeTime)
        {
            if (mSocket != null)
            {
                readBytes = mSocket.GetReadBytes() - mSocketTrafficAtRequestStart.RecvBytes;
                writtenBytes = mSocket.GetWrittenBytes() - mSocketTrafficAtRequestStart.SentBytes;
                readTime = mSocket.GetReadTime() - mSocketTrafficAtRequestStart.RecvTime;
                writeTime = mSocket.GetWriteTime() - mSocketTrafficAtRequestStart.SentTime;
                return;
            }

            readBytes = mReader.GetReadBytes() - mReaderTrafficAtRequestStart.RecvBytes;
            writtenBytes = mWriter.GetWrittenBytes() - mReaderTrafficAtRequestStart.SentBytes;
            readTime = 0;
            writeTime = 0;
        }

        /// <summary>
        /// These four types mark a request the server could not understand but can answer. The
        /// caller sends the error and drops the rest of the request instead of closing, unless SSL
        /// prevents that.
        /// </summary>
        static bool IsVersionException(Exception e)
        {
            return (e is MethodVersion.MethodVersionNotSupportedException) ||
                (e is MethodVersion.MethodNotFoundException) ||
                (e is CmCallContextChangeVersionNotSupportedException) ||
                (e is CmCallContextMessageVersionNotSupportedException);
        }

        /// <summary>
        /// Serialization time is the elapsed time minus the socket write time and the LZ4
        /// compression time spent meanwhile, e.g. 40 - 15 - 5 = 20 ms. Flush runs after the
        /// measurement, so its write is not counted. A failure is logged and returned as false so
        /// the caller closes the connection.
        /// </summary>
        bool SendSuccessfulResponse(
            INetworkMessage response,
            PlasticBinaryWriter writer,
            PlasticMethods method,
            PlasticMethodCall methodCall)
        {
            try
            {
                Stopwatch st = Stopwatch.StartNew();
                long socketWriteTime = GetSocketWriteTime(mSocket);
                long compressTimeBefore;
                long compressTimeAfter;
                long uncompressTime;
                GetLz4Times.FromWriter(writer, out compressTimeBefore, out uncompressTime);
                response.Serialize(writer);
                GetLz4Times.FromWriter(writer, out compressTimeAfter, out uncompressTime);
                st.Stop();
                methodCall.AddSerializationTime((int)(
                    st.ElapsedMilliseconds -
                    (GetSocketWriteTime(mSocket) - socketWriteTime) -
                    (compressTimeAfter - compressTimeBefore)));
                writer.Flush();
                return true;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "conn {0,4}. Error sending a successful response for method [{1}]. {2}",
                    mConnectionId, method.ToString(), ex.Message);
                mLog.Debug(ex.StackTrace);
                return false;
            }
        }

        static long GetSocketWriteTime(IServerSideSocket socket)
        {
            if (socket == null)
                return 0;

            return socket.GetWriteTime();
        }

        /// <summary>
        /// Writes through the writer StreamStack.GetNonBufferedWriter returns for it. A false
        /// result makes callers close the connection or rethrow.
        /// </summary>
        static bool SendExceptionResponse(
            long connectionId,
            byte protocolVersion,
            Exception e, PlasticBinaryWriter writer, string action)
        {
            try
            {
                writer = StreamStack.GetNonBufferedWriter(writer);
                ExceptionSerialization.SerializeErrorResponse(
                    e, protocolVersion, writer);
                writer.Flush();
                return true;
            }
            catch(Exception ex)
            {
                mLog.ErrorFormat(
                    "conn {0,4}. Error sending an exception response for [{1}]. {2}",
                    connectionId, action, ex.Message);
                mLog.Debug(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Closing requested by the connection list also goes through the idle check, so a running
        /// call is not cut off mid-stream.
        /// </summary>
        void ConnectionFromClientList.IConnection.FinishConn()
        {
            FinishConnectionOnlyIfIdle(this);
        }

        /// <summary>
        /// Only acts when the stream is a StreamStack with a PlasticBufferedStream layer.
        /// CloseConnection calls it so output still pending in the buffer is dropped instead of
        /// written while the writer is closed.
        /// </summary>
        static void DiscardBufferedContent(Stream stream)
        {
            StreamStack stack = stream as StreamStack;

            if (stack == null)
                return;

            PlasticBufferedStream bufferedStream = stack.GetStream(typeof(PlasticBufferedStream))
                as PlasticBufferedStream;

            if (bufferedStream == null)
                return;

            bufferedStream.DiscardBufferedContent();
        }

        /// <summary>
        /// Time spent so far waiting for data in BeginReceive, from the timer that ReceiveAsync and
        /// MessageReceivedAsync run.
        /// </summary>
        int ConnectionFromClientList.IConnection.GetMsecWaitingInBeginReceive()
        {
            return mTimeBeginReceive.GetMsecs();
        }

        long ConnectionFromClientList.IConnection.GetId()
        {
            return mConnectionId;
        }

        string ConnectionFromClientList.IConnection.GetUnderlyingProtocol()
        {
            return mSocket.GetUnderlyingProtocol();
        }

        ConnectionFromClientList.Status ConnectionFromClientList.IConnection.GetCurrentStatus()
        {
            return mCurrentStatus;
        }

        DateTime ConnectionFromClientList.IConnection.GetUtcDateCreated()
        {
            return mUtcDateCreated;
        }

        DateTime ConnectionFromClientList.IConnection.GetUtcDateEnteredCurrentStatus()
        {
            return mUtcDateCurrentStatus;
        }

        string ConnectionFromClientList.IConnection.GetClientAddress()
        {
            return GetClientAddress(GetClientIp());
        }

        /// <summary>
        /// Unit tests get a fixed string, and a connection without a socket gets an empty string.
        /// </summary>
        string ConnectionFromClientList.IConnection.GetLocalEndPoint()
        {
            // to avoid exceptions in unit tests where socket is not defined
            if (mUnitTesting)
                return "nunit-testing-fake-local-end-point";

            if (mSocket == null)
                return string.Empty;

            return mSocket.GetLocalEndPoint();
        }

        long ConnectionFromClientList.IConnection.GetRequestAttendedCount()
        {
            // Counts every request that reached the request counter, including failed ones.
            return mRequestCount;
        }

        long WorkerThreadPool.IConnectionFromClient.GetConnId()
        {
            return mConnectionId;
        }

        /// <summary>
        /// Copies the fields of the stored context message into CmCallContext.Current so the stub
        /// sees the caller's credentials, organization, security context and transaction.
        /// </summary>
        void InitializeCallContextFromCallContextMsg(ICmCallContextMessage msg)
        {
            CmCallContext.Current.SetFromNetwork(
                msg.UserCredentials,
                msg.Organization,
                msg.SecurityCtx,
                msg.Version,
                msg.MachineName,
                msg.CurrentTransaction,
                msg.FullVersion,
                msg.ImportAuthor);
        }

        /// <summary>
        /// Called by the network thread for connections queued through LaunchReceiveAsync. It
        /// starts an asynchronous receive with MessageReceivedAsync as callback and only then
        /// starts the wait timer. On failure the connection is closed, or flagged if a call runs,
        /// and the exception reaches the network thread.
        /// </summary>
        void NetworkThread.IConnectionFromClient.ReceiveAsync()
        {
            if (mSocket == null)
            {
                // feature teams cmd clients doesn't have a socket
                return;
            }

            try
            {
                mLog.DebugFormat("conn {0,4}. ReceiveAsync", mConnectionId);
                mSocket.BeginReceive(mSmallBuffer, MessageReceivedAsync);
                mTimeBeginReceive.Enter();
            }
            catch (Exception)
            {
                mLog.ErrorFormat("conn {0,4}. ReceiveAsync Failed", mConnectionId);
                FinishConnectionOnlyIfIdle(this);

                throw;
            }
        }

        /// <summary>
        /// Tests without a socket always count as alive.
        /// </summary>
        bool WorkerThreadPool.IConnectionFromClient.IsAlive()
        {
            // just for testing!
            if (mSocket == null)
                return true;

            return mSocket.IsAlive();
        }

        /// <summary>
        /// The timestamp lets ProcessMethodCall log how long the request waited in the pool. Unit
        /// tests run the call synchronously on the current thread.
        /// </summary>
        void EnqueueWorkInThreadPool()
        {
            mEnqueuedTimeStamp = Environment.TickCount;

            if (mUnitTesting)
            {
                ProcessMethodCall();
            }
            else WorkerThreadPool.Get().EnqueueWork(this, ProcessMethodCall);
        }

        /// <summary>
        /// Unit tests drive each call directly, so no receive is started.
        /// </summary>
        void LaunchReceiveAsync()
        {
            if (mUnitTesting)
                return;

            NetworkThread.Enqueue(this);
        }

        /// <summary>
        /// All three conditions hold only after BeginProcessMessages and before
        /// CreateReaderAndWriter, so this is true once per production connection.
        /// </summary>
        static bool FirstRequest(
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer,
            CapabilityNegotiationData cap)
        {
            return reader == null && writer == null && cap != null;
        }

        /// <summary>
        /// Stacks a buffered stream with a 2 * 1024 * 1024 = 2,097,152 byte buffer from the shared
        /// pool on top of the current stack. The reader and writer are built on the same stack and
        /// share that buffered layer.
        /// </summary>
        static void CreateReaderAndWriter(
            StreamStack st, out PlasticBinaryReader reader, out PlasticBinaryWriter writer)
        {
            st.Stack(PlasticBufferedStream.WithBufferPool(
                st.Top(), FlexibleBufferPool.Shared, 2 * 1024 * 1024));

            reader = new PlasticBinaryReader(st);
            writer = new PlasticBinaryWriter(st);
        }

        /// <summary>
        /// Without a certificate the connection stays plain. Otherwise it runs a blocking server
        /// handshake with no client certificate, SslProtocols.None, which lets the operating system
        /// pick the protocol, and no revocation check, then stacks the SslStream over the raw
        /// stream.
        /// </summary>
        static void AuthenticateConnection(
            CapabilityNegotiationData cap, ConnectionFromClient conn,
            PlasticMethodCall methodCall)
        {
            if (cap.Cert == null)
                return;

            // The SslAuth status covers the handshake so the connection list can tell a connection
            // stuck in TLS from one running a method.
            conn.SetStatus(ConnectionFromClientList.Status.SslAuth);
            methodCall.SetStatus(PlasticMethodCall.Status.SslAuth);

            SslStream sslStream = new SslStream(cap.St.Top());

            int startTime = Environment.TickCount;
            sslStream.AuthenticateAsServer(cap.Cert, false, SslProtocols.None, false);
            conn.SetStatus(ConnectionFromClientList.Status.Active);
            mLog.DebugFormat(
                "conn {0,4}. AuthenticateConnection {1} ms",
                conn.mConnectionId, Environment.TickCount - startTime);
            cap.St.Stack(sslStream);
        }

        /// <summary>
        /// A reader whose stack holds no SslStream leaves the call log without SSL data.
        /// </summary>
        static void SetSslInCallLog(PlasticBinaryReader reader, PlasticMethodCall methodCall)
        {
            SslStream sslStream = StreamStack.GetStream<SslStream>(reader);

            if (sslStream == null)
                return;

            methodCall.SetSsl(sslStream.SslProtocol);
        }

        /// <summary>
        /// One byte selects the kind of change, then the matching message is read. The stored
        /// context is changed in place, so the change holds for all later calls on the connection.
        /// A byte that matches no case reads nothing more.
        /// </summary>
        void ReceiveChangeInCallContext(PlasticBinaryReader reader, ICmCallContextMessage callCtx)
        {
            ChangeInCallContext eChange = (ChangeInCallContext)reader.ReadByte();

            switch (eChange)
            {
                case ChangeInCallContext.TransactionChanged:
                    ITransactionCtxChange transChange = mCtxMsgCreator.CreateTransCtxChangeMsg();
                    transChange.Deserialize(reader);
                    callCtx.CurrentTransaction = transChange.GetTransactionId();
                    mLog.InfoFormat("conn {0,4}. CmCallContext TransactionId changed to {1}",
                        mConnectionId, transChange.GetTransactionId());

                    LogManager.SetThreadContextProperty(
                        "TransactionID", transChange.GetTransactionId().ToString());
                    break;
                case ChangeInCallContext.SecurityCtxChanged:
                    ISecCtxChange secChange = mCtxMsgCreator.CreateSecurityCtxChangeMsg();
                    secChange.Deserialize(reader);
                    callCtx.SecurityCtx = secChange.GetSecurityCtx();
                    callCtx.ImportAuthor = secChange.GetImportAuthor();
                    mLog.InfoFormat(
                        "conn {0,4}. CmCallContext SecurityCtxChanged changed to [{1}]. Author: [{2}]",
                        mConnectionId, secChange.GetSecurityCtx(), secChange.GetImportAuthor());
                    break;
                case ChangeInCallContext.CredentialsChanged:
                    ICredsCtxChange credsChange = mCtxMsgCreator.CreateCredsCtxChangeMsg();
                    credsChange.Deserialize(reader);
                    callCtx.UserCredentials = credsChange.GetUserCredentials();
                    mLog.InfoFormat(
                        "conn {0,4}. CmCallContext UserCredentials changed to {1} {2}",
                        mConnectionId,
                        credsChange.GetUserCredentials().Mode,
                        credsChange.GetUserCredentials().User.Data);

                    LogManager.SetThreadContextProperty(
                        "UserId", credsChange.GetUserCredentials().User.Data);
                    break;
            }
        }

        /// <summary>
        /// Null in unit tests and without a socket; GetClientAddress turns null into an empty
        /// string.
        /// </summary>
        IPAddress GetClientIp()
        {
            // to avoid exceptions in unit tests where socket is not defined
            if (mUnitTesting)
                return null;

            if (mSocket == null)
                return null;

            return mSocket.GetClientAddress();
        }

        string GetClientAddress(IPAddress addr)
        {
            // to avoid exceptions in unit tests where socket is not defined
            if (mUnitTesting)
                return "nunit-testing-fake-client";

            if (addr == null)
                return string.Empty;

            return addr.ToString();
        }

        /// <summary>
        /// The error code follows the protocol version: the 16-bit id for versions above 0, and the
        /// mapped byte for version 0.
        /// </summary>
        static IStub FindStub(PlasticMethods method, byte protocolVersion, IStubList stubList)
        {
            IStub stub = stubList.FindStub(method);
            if (stub != null)
                return stub;

            if (protocolVersion > 0)
                throw new MethodVersion.MethodNotFoundException((ushort)method);

            PlasticMethodsVersion0 version0method;
            if (ConvertPlasticMethods.TryToVersion0(method, out version0method))
                throw new MethodVersion.MethodNotFoundException((byte)version0method);

            // We don't know how to write in this protocol version
            throw new MethodVersion.MethodNotFoundException(byte.MaxValue);
        }

        /// <summary>
        /// The timestamp is taken with the status so GetUtcDateEnteredCurrentStatus shows how long
        /// the connection has been in it.
        /// </summary>
        void SetStatus(ConnectionFromClientList.Status status)
        {
            mUtcDateCurrentStatus = DateTime.UtcNow;
            mCurrentStatus = status;
        }

        /// <summary>
        /// Looks at the exception and one level of InnerException only.
        /// </summary>
        static bool IsTimeoutException(Exception e)
        {
            if (e is SocketException)
                return ((SocketException)e).SocketErrorCode == SocketError.TimedOut;

            if (e.InnerException != null && e.InnerException is SocketException)
                return ((SocketException)e.InnerException).SocketErrorCode == SocketError.TimedOut;

            return false;
        }

        /// <summary>
        /// An empty string stands for missing credentials, user or user data when it is passed to
        /// the allow and deny checks.
        /// </summary>
        static string GetUserToCheckAllowed(ICmCallContextMessage cmCallContext)
        {
            if (cmCallContext.UserCredentials != null &&
                cmCallContext.UserCredentials.User != null &&
                cmCallContext.UserCredentials.User.Data != null)
            {
                return cmCallContext.UserCredentials.User.Data;
            }

            return string.Empty;
        }

        /// <summary>
        /// A null organization is passed to the allow list as an empty string.
        /// </summary>
        static string GetOrganizationToCheckAllowed(ICmCallContextMessage cmCallContext)
        {
            string organization = cmCallContext.Organization;
            return organization ?? string.Empty;
        }

        /// <summary>
        /// While ProcessMethodCall runs, only the flag is set; that method checks it at the start,
        /// before running the stub and after the response, and closes there. Otherwise the
        /// connection closes at once.
        /// </summary>
        static void FinishConnectionOnlyIfIdle(ConnectionFromClient conn)
        {
            if (conn.mbIsProcessMethodRunning)
            {
                conn.mbForceCloseConnectionOnProcessMethod = true;
                return;
            }

            conn.CloseConnection();
        }

        /// <summary>
        /// mbIsFinished makes repeated calls return early. Order: close the socket, drop pending
        /// buffered output, close the reader, then the writer's file. Errors are logged, and the
        /// connection is removed from the list in every case.
        /// </summary>
        void CloseConnection()
        {
            if (mbIsFinished)
                return;

            try
            {
                mbIsFinished = true;
                try
                {
                    if (mSocket != null)
                    {
                        mLog.InfoFormat(
                            "conn {0,4} from {1} closed. Requests attended: {2, 4}",
                            mConnectionId,
                            GetClientAddress(GetClientIp()), mRequestCount);
                        mSocket.Close();
                    }

                    if (mWriter != null)
                        DiscardBufferedContent(mWriter.GetInnerStream());

                    if (mReader != null)
                        mReader.Close();

                    if (mWriter != null)
                        mWriter.CloseFile();
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "conn {0,4}. Error finishing connection {1}", mConnectionId, ex.Message);
                    mLog.Debug(ex.StackTrace);
                }
            }
            finally
            {
                ConnectionFromClientList.Remove(this);
            }
        }

        /// <summary>
        /// Shared by all connections; only MessageReceivedAsync changes it, atomically, and it is
        /// used for logging.
        /// </summary>
        static int mAwaked = 0;

        /// <summary>
        /// These fields are read and written from the receive callback, worker threads and the
        /// network thread, hence volatile.
        /// </summary>
        volatile bool mbIsFinished = false;

        volatile bool mbForceCloseConnectionOnProcessMethod = false;
        volatile bool mbIsProcessMethodRunning = false;
        /// <summary>
        /// Starts at the current version; capability negotiation may change it, and ReadMethod,
        /// FindStub and exception serialization all depend on it.
        /// </summary>
        volatile byte mProtocolVersion = CURRENT_PROTOCOL_VERSION;

        /// <summary>
        /// Snapshots taken at the end of each request; CalculateTraffic subtracts them from the
        /// current counters.
        /// </summary>
        Traffic mReaderTrafficAtRequestStart = new Traffic();
        Traffic mSocketTrafficAtRequestStart = new Traffic();

        /// <summary>
        /// Cumulative LZ4 times at the end of the previous request, used for per-request
        /// differences.
        /// </summary>
        long mCompressTimeAtRequestStart = 0;
        long mUncompressTimeAtRequestStart = 0;

        /// <summary>
        /// Target of each BeginReceive.
        /// </summary>
        readonly byte[] mSmallBuffer = new byte[256];

        bool mbPortIsListeningLocallyOnly = false;
        bool mbIsTubeCall = false;

        /// <summary>
        /// Version 1 and above use 16-bit method ids; version 0 uses one byte.
        /// </summary>
        const byte CURRENT_PROTOCOL_VERSION = 1;

        long mConnectionId;
        IServerSideSocket mSocket;

        PlasticBinaryReader mReader;
        PlasticBinaryWriter mWriter;

        IStubList mStubList;

        ICmCallContextMessage mInitialCmCallContext;
        /// <summary>
        /// Default creator, replaced only when a creator is passed in.
        /// </summary>
        ICallCtxMsgObjCreator mCtxMsgCreator = new CallCtxMessageObjCreator();
        ICheckNetworkAllowList mCheckNetworkAllowList;
        IDenyAccessToUser mDenyAccessToUser;

        /// <summary>
        /// Non-null until the first request has negotiated.
        /// </summary>
        CapabilityNegotiationData mCapabilityNegotiationData;

        bool mUnitTesting = false;
        ConnectionFromClientList.TimeInBeginReceive mTimeBeginReceive =
            new ConnectionFromClientList.TimeInBeginReceive();

        /// <summary>
        /// Increased atomically once per ProcessMethodCall that gets past the initial checks.
        /// </summary>
        long mRequestCount = 0;

        /// <summary>
        /// TickCount value set by EnqueueWorkInThreadPool.
        /// </summary>
        int mEnqueuedTimeStamp;

        /// <summary>
        /// Lets the test entry points tell a new session from a continued one.
        /// </summary>
        Stream mPreviousTestStream;

        IStubReadFinished mNotifyReadFinishedForTesting;

        ConnectionFromClientList.Status mCurrentStatus;
        DateTime mUtcDateCurrentStatus;
        DateTime mUtcDateCreated;

        /// <summary>
        /// Static so ids of connections without a socket stay distinct across instances.
        /// </summary>
        static int mTestingConnectionCount;

        /// <summary>
        /// Passed to capability negotiation; the testing factories pass null.
        /// </summary>
        FlexibleBufferPool mLz4BufferPool;

        static readonly ILog mLog = LogManager.GetLogger("PlasticProto.ConnectionFromClient");
    }
}
