/*
 * Sends one remote method call to a server over a pooled binary connection and reads back either a
 * response or a serialized exception. InvokeMethod runs a retry loop around SendAndWait, which
 * gets a connection (resolving cloud hosts and negotiating SSL and capabilities on new ones),
 * sends the full call context on a new connection or only the parts that changed, and then writes
 * the method code and message. On a version-negotiation error the server is told to discard the
 * bytes just written, and the context is resent at lower versions that are cached per server. An
 * unreachable local server may be woken by Wake-on-LAN before the call is retried.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Utils.Buffers;
using PlasticPipe.Client;
using PlasticPipe.PlasticProtocol.Messages;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

using CodiceDNS = PlasticPipe.Client.DnsResolveNameToIp;
using CodiceKnownError = PlasticPipe.Client.KnownRecoverableException;

#endregion

namespace PlasticPipe.PlasticProtocol.Client
{
    /// <summary>
    /// Each instance holds the collaborators passed in by its factory and a traffic accumulator
    /// shared by every call made through it. The loggers and the assembly version are static and
    /// shared by all instances.
    /// </summary>
    public class ClientTransport
    {
        /// <summary>
        /// Cached knowledge of how a server accepts SSL. RemotingSsl stacks SSL straight onto the
        /// new connection, and UpgradeToSsl negotiates the switch over plain TCP. Unknown makes
        /// StartSslConnection try RemotingSsl first and UpgradeToSsl second.
        /// </summary>
        public enum SslSupportedByServer
        {
            RemotingSsl,
            UpgradeToSsl,
            Unknown
        }

        /// <summary>
        /// Per-connection record of the transaction, security context, credentials and import
        /// author last sent to the server. It is compared with the ambient call context before
        /// every call, so only the parts that changed are resent. Every read and write takes
        /// mSyncLock.
        /// </summary>
        public class CallContextDataSentToServer
        {
            public CallContextDataSentToServer(
                Guid trId,
                CmCallContext.SecurityContext securityCtx,
                Credentials creds,
                string importAuthor)
            {
                mSentTransaction = trId;
                mSentSecurityCtx = securityCtx;
                mSentCredentials = creds;
                mImportAuthor = importAuthor;
            }

            /// <summary>
            /// True when the ambient current transaction differs from the recorded one;
            /// GetChangesInCallContext then sends a transaction change and records the new id.
            /// </summary>
            internal bool TransactionChanged()
            {
                lock (mSyncLock) {
                    return CmCallContext.Current.GetCurrentTransaction() != mSentTransaction;
                }
            }

            /// <summary>
            /// Security context and import author are checked together because they travel in one
            /// change message, so a difference in either one makes both be resent.
            /// </summary>
            internal bool SecurityCtxChanged()
            {
                lock (mSyncLock) {
                    return CmCallContext.ForTransport.GetSecurityContext() != mSentSecurityCtx ||
                           CmCallContext.ForTransport.GetImportAuthor() != mImportAuthor;
                }
            }

            /// <summary>
            /// Null cases are settled first. Both null, or the same reference, means no change.
            /// Nothing recorded but credentials given means changed. Credentials recorded but null
            /// passed counts as unchanged, so nothing is resent. Otherwise mode, user data and
            /// password are compared by value.
            /// </summary>
            internal bool CredentialsChanged(Credentials creds)
            {
                lock (mSyncLock) {
                    if (creds == mSentCredentials)
                        return false;

                    // cannot be both of them null
                    if (mSentCredentials == null)
                        return true;

                    // if we are here it is not null
                    if (creds == null)
                        return false;

                    return mSentCredentials.Mode != creds.Mode || mSentCredentials.User.Data != creds.User.Data ||
                           mSentCredentials.User.Password != creds.User.Password;
                }
            }

            /// <summary>
            /// The Update overloads are called as soon as a change message is built and before it
            /// is serialized, so the record already holds what is about to be sent.
            /// </summary>
            internal void Update(Guid trId)
            {
                lock (mSyncLock) {
                    mSentTransaction = trId;
                }
            }

            internal void Update(CmCallContext.SecurityContext securityCtx, string importAuthor)
            {
                lock (mSyncLock) {
                    mSentSecurityCtx = securityCtx;
                    mImportAuthor = importAuthor;
                }
            }

            internal void Update(Credentials creds)
            {
                lock (mSyncLock) {
                    mSentCredentials = creds;
                }
            }

            Guid mSentTransaction;
            CmCallContext.SecurityContext mSentSecurityCtx;
            Credentials mSentCredentials;
            string mImportAuthor;

            /// <summary>
            /// Guards the four fields, so a change check and an update never see a half-written
            /// record.
            /// </summary>
            object mSyncLock = new object();
        }

        /// <summary>
        /// ProtocolVersion decides between one-byte and two-byte method codes in WriteMethod.
        /// IsNewlyCreated tells GetConnection whether SSL and capability negotiation are still
        /// needed. StackStream wraps the current stream, as StartRemotingSsl does with SSL.
        /// </summary>
        public interface IPlasticProtocolClientConnection : IClientConnection
        {
            byte ProtocolVersion { get; set; }
            void SetCallContextSentToServer(
                Guid currentTransaction, CmCallContext.SecurityContext securityCtx, Credentials creds, string importAuthor);
            CallContextDataSentToServer GetCallContext();
            bool IsNewlyCreated();
            void StackStream(Func<Stream, Stream> CreateStreamAction);
            PlasticBinaryReader GetReader();
            PlasticBinaryWriter GetWriter();
        }

        /// <summary>
        /// Per-server cache of the SSL mode that worked. When the instance holds null, every new
        /// SSL connection starts again from Unknown.
        /// </summary>
        public interface ISslSupportByServer
        {
            SslSupportedByServer Get(PlasticServer server);
            void Set(PlasticServer server, SslSupportedByServer support);
        }

        /// <summary>
        /// Per-server cache of the highest versions the server accepted, for the full call-context
        /// message and for each change-message type. It is filled from version exceptions and read
        /// back so later connections start at that version.
        /// </summary>
        public interface ICallCtxMsgVersionSupportedByServer
        {
            bool GetChgMsgSupportedVersion(
                PlasticServer server, PlasticPipe.PlasticProtocol.Messages.ChangeInCallContext msgType, out byte version);
            void SetChgMsgSupportedVersion(
                PlasticServer server, PlasticPipe.PlasticProtocol.Messages.ChangeInCallContext msgType, byte version);
            bool GetCallContextMsgSupportedVersion(PlasticServer server, out byte version);
            void SetCallContextMsgSupportedVersion(PlasticServer server, byte version);
        }

        /// <summary>
        /// TryResolve maps a cloud server to the host, port and optional credentials to use.
        /// OrganizationMigratedToNewLocation is called when a cloud organization reports a move, or
        /// when its host cannot be resolved.
        /// </summary>
        public interface IResolveCloudServer
        {
            bool TryResolve(
                PlasticServer server, out string host, out int port, out Credentials creds, out string error);
            void OrganizationMigratedToNewLocation(
                PlasticServer cloudServer);
        }

        /// <summary>
        /// NegotiateActiveDirectory calls these in order: wrap the connection's inner stream,
        /// authenticate as client, write one byte through the wrapper, then close the wrapper while
        /// the inner stream stays open.
        /// </summary>
        public interface INegotiateActiveDirectory
        {
            void CreateStream(Stream innerStream, bool leaveInnerStreamOpen);
            void AuthenticateAsClient();
            void WriteByte(byte b);
            void CloseStream();
        }

        /// <summary>
        /// The connection creator is given the same DNS resolver that the Wake-on-LAN fallback
        /// uses, and the default creator builds the call-context messages.
        /// </summary>
        public static ClientTransport Create(
            ISslSupportByServer support, ICallCtxMsgVersionSupportedByServer ctxMsgVersionSupport,
            FlexibleBufferPool lz4BufferPool, INegotiateActiveDirectory negotiateActiveDirectory,
            CodiceDNS dnsNameToIp, int connTimeoutMsec, IResolveCloudServer resolveCloudServer)
        {
            return new ClientTransport(
                new ConnectionCreator(dnsNameToIp), dnsNameToIp, 
                support, new CallCtxMessageObjCreator(),
                ctxMsgVersionSupport, lz4BufferPool, negotiateActiveDirectory, 
                connTimeoutMsec, resolveCloudServer);
        }

        /// <summary>
        /// The testing factories pass null for collaborators they do not need. A null DNS resolver
        /// makes the Wake-on-LAN fallback rethrow, null SSL support makes every SSL connection
        /// start from Unknown, and null version support means no version is cached.
        /// </summary>
        public static ClientTransport CreateForTesting(IConnectionCreator connCreator, FlexibleBufferPool lz4BufferPool)
        {
            return new ClientTransport(
                connCreator, null, null, new CallCtxMessageObjCreator(), null, lz4BufferPool, null, 0, null);
        }

        public static ClientTransport CreateForTestingWithResolveCloudServer(
            IConnectionCreator connCreator, IResolveCloudServer resolveCloudServer)
        {
            return new ClientTransport(
                connCreator, null, null, new CallCtxMessageObjCreator(), null, null, null, 0, resolveCloudServer);
        }

        public static ClientTransport CreateForTesting(
            IConnectionCreator connCreator, ICallCtxMsgObjCreator creator,
            ICallCtxMsgVersionSupportedByServer ctxMsgVersionSupport, FlexibleBufferPool lz4BufferPool)
        {
            return new ClientTransport(
                connCreator, null, null, creator, ctxMsgVersionSupport, lz4BufferPool, null, 0, null);
        }

        public static ClientTransport CreateForTesting(
            IConnectionCreator connCreator, ISslSupportByServer sslSupport, FlexibleBufferPool lz4BufferPool)
        {
            return new ClientTransport(
                connCreator, null, sslSupport, new CallCtxMessageObjCreator(), null, lz4BufferPool, null, 0, null);
        }

        /// <summary>
        /// Set when a failed attempt in SendAndWaitWithRetry is followed by another attempt, except
        /// repeats caused by an organization migration; it is never reset.
        /// </summary>
        public bool IsInMethodRetryForTesting()
        {
            return mbIsInMethodRetryForTesting;
        }

        ClientTransport(
            IConnectionCreator connCreator, CodiceDNS dnsNameToIp, ISslSupportByServer sslSupport,
            ICallCtxMsgObjCreator ctxMsgCreator, ICallCtxMsgVersionSupportedByServer ctxMsgSupport,
            FlexibleBufferPool lz4BufferPool, INegotiateActiveDirectory negotiateActiveDirectory,
            int connTimeoutMsec, IResolveCloudServer resolveCloudServer)
        {
            mConnectionCreator = connCreator;
            mDnsNameToIp = dnsNameToIp;
            mSslSupport = sslSupport;
            mCtxMsgCreator = ctxMsgCreator;
            mCtxMsgVersionSupport = ctxMsgSupport;
            mLz4BufferPool = lz4BufferPool;
            mNegotiateActiveDirectory = negotiateActiveDirectory;
            mConnTimeoutMsec = connTimeoutMsec;
            mResolveCloudServer = resolveCloudServer;
        }

        /// <summary>
        /// Wraps the retrying send so that elapsed time, method and server URL are logged on both
        /// success and failure. Environment.TickCount differences are in milliseconds.
        /// </summary>
        public void InvokeMethod(
            PlasticServer server, PlasticMethods method, Credentials creds,
            INetworkMessage msg, INetworkMessage response)
        {
            int startTick = Environment.TickCount;

            try {
                SendAndWaitWithRetry(
                    server, method, creds, msg, response, mLz4BufferPool,
                    mNegotiateActiveDirectory, mConnTimeoutMsec, mResolveCloudServer);
            }
            finally {
                mLog.DebugFormat(
                    "prt:{0, 8}|{1, -30}|{2}",
                    Environment.TickCount - startTick, method, server.OriginalUrl);
            }
        }

        /// <summary>
        /// Reads the totals mTotalTraffic has gathered over every call made through this instance,
        /// whichever connection carried them; GetRecvBytes does the same for received bytes.
        /// </summary>
        public ulong GetSentBytes()
        {
            return (ulong)mTotalTraffic.GetTotal().SentBytes;
        }

        public ulong GetRecvBytes()
        {
            return (ulong)mTotalTraffic.GetTotal().RecvBytes;
        }

        /// <summary>
        /// Repeats SendAndWait until it succeeds or an exception is rethrown. retryCount counts
        /// retries granted by InvokeMethodRetry.HandleRetry and is passed back to it, while
        /// wakeOnLanRetryCount limits the Wake-on-LAN fallback on its own. Once a write method has
        /// been retried, bRetryWriteMethod stays true, so later attempts refuse pooled connections
        /// in GetConnection.
        /// </summary>
        void SendAndWaitWithRetry(
            PlasticServer server, PlasticMethods method,
            Credentials creds, INetworkMessage msg,
            INetworkMessage response, FlexibleBufferPool lz4BufferPool,
            INegotiateActiveDirectory negotiateActiveDirectory,
            int connTimeoutMsec, IResolveCloudServer resolveCloudServer)
        {
            uint retryCount = 0;
            uint wakeOnLanRetryCount = 0;

            bool bRetryWriteMethod = false;

            while (true) {
                try {
                    SendAndWait(
                        server, method, creds, msg, response, bRetryWriteMethod,
                        lz4BufferPool, negotiateActiveDirectory, connTimeoutMsec, resolveCloudServer);

                    // Only a successful call records the host as recently connected. A success
                    // that needed retries is reported together with the number of retries it took.
                    InvokeMethodRetry.AddRecentConnection(server.Host);

                    if (retryCount != 0) {
                        InvokeMethodRetry.NotifySuccess(
                            server.OriginalUrl + "." + method, retryCount);
                    }
                    return;
                } catch (CmOrganizationMigratedException orgEx) {
                    mLog.InfoFormat(
                        "Organization migrated to new location. Will try to find the new location by repeating the method: {0}",
                        orgEx.Organization);
                    resolveCloudServer.OrganizationMigratedToNewLocation(server);
                    continue;
                } catch (Exception ex) {
                    // A DNS failure on a cloud server also reports the organization as moved, then
                    // falls through to the normal retry decision below.
                    if (ex is CodiceDNS.PlasticDnsSocketException) {
                        if (server.IsCloud) {
                            mLog.InfoFormat(
                                "Can't resolve the IP for cloud server organization {0}. " +
                                "Will clean up the cached organization information to force  to retrieve it again in the next call. {1}",
                                server.Organization, ex.Message);

                            resolveCloudServer.OrganizationMigratedToNewLocation(server);
                        }
                    }

                    InvokeMethodRetry.RetryType retryType =
                        InvokeMethodRetry.GetMethodRetryType(method);

                    string logData = server.OriginalUrl + "." + method;

                    // When HandleRetry allows another attempt, the count grows and the loop
                    // repeats. Otherwise the Wake-on-LAN fallback below is considered.
                    if (InvokeMethodRetry.HandleRetry(
                            retryType, ex, logData, server, mDnsNameToIp, retryCount)) {
                        retryCount++;
                    }
                    else {
                        // The fallback applies only when all of these hold: the method is
                        // retriable, the error is an unreachable-server error, fewer than three
                        // wake attempts have been made (counts 0, 1 and 2 pass), a DNS resolver is
                        // present, and the host's IP appears in the local ARP table.
                        if (retryType == InvokeMethodRetry.RetryType.DontRetry)
                            throw;

                        if (!CmSocketError.IsUnreachableServerError(ex))
                            throw;

                        if (wakeOnLanRetryCount > 2)
                            throw;

                        if (mDnsNameToIp == null)
                            throw;

                        // The host name is resolved again here because the ARP lookup needs the IP
                        // address, not the name.
                        IPAddress ip = mDnsNameToIp.Resolve(server.Host);
                        PhysicalAddress physicalAddress;

                        if (!GetArpTable.TryGetPhysicalAddress(ip, out physicalAddress))
                            throw;

                        mLog.InfoFormat(
                            "Could not contact {0}, but it is in the local network so we're going to retry sending a Wake On Lan, wait 1 second and retry",
                            server.OriginalUrl);

                        // If sending the packet fails, the original call error is thrown rather
                        // than the Wake-on-LAN error, so callers see why the call itself failed.
                        try {
                            SendWakeOnLan.Send(physicalAddress);
                        } catch (Exception wakeOnLanException) {
                            mLog.ErrorFormat(
                                "Error trying to send WOL package. {0}", wakeOnLanException.Message);
                            throw ex;
                        }

                        wakeOnLanRetryCount++;

                        // Gives the woken machine one second before the next attempt.
                        Thread.Sleep(1000);
                    }

                    mbIsInMethodRetryForTesting = true;

                    // A retried write method must not reuse a pooled connection; GetConnection
                    // enforces this while the flag is set.
                    if (retryType == InvokeMethodRetry.RetryType.Write)
                        bRetryWriteMethod = true;

                    continue;
                }
            }
        }

        /// <summary>
        /// Makes one attempt: get a connection, then loop sending context, method and message until
        /// a response is read or an exception is thrown. The loop repeats only after a call-context
        /// version exception, with the context adjusted; every other outcome returns or throws. The
        /// finally block logs byte and time deltas for the call and releases the connection.
        /// </summary>
        void SendAndWait(
            PlasticServer plasticServer, PlasticMethods method,
            Credentials creds, INetworkMessage msg, INetworkMessage response,
            bool bRetryWriteMethod, FlexibleBufferPool lz4BufferPool,
            INegotiateActiveDirectory negotiateActiveDirectory, int connTimeoutMsec,
            IResolveCloudServer resolveCloudServer)
        {
            PlasticStopwatch swLoop = PlasticStopwatch.StartNew();

            // Version limits learned from the server during this attempt; each pass of the loop
            // applies them when it serializes the context changes again.
            List<CmCallContextChangeVersionNotSupportedException> ctxChgNotSupExceptions =
                    new List<CmCallContextChangeVersionNotSupportedException>();

            CmCallContextMessageVersionNotSupportedException ctxMsgNotSupException = null;

            // Computed only once per attempt. GetChangesInCallContext updates the connection's
            // record while it builds the list, so computing it again after a retry would find
            // nothing changed and the changes would never be resent.
            List<PlasticPipe.PlasticProtocol.Messages.ICtxChangeMsg> changes = null;

            IPlasticProtocolClientConnection conn = null;

            CallStats statsAtBegin;
            Traffic trafficAtStart;

            long methodTotalMsec = 0;
            long methodRoundTripMsec = 0;

            bool bIsNewlyCreated = false;

            // swLoop times the whole attempt, while swLoopAux times only client-side serialization
            // and is restarted on each pass of the loop.
            PlasticStopwatch swLoopAux = PlasticStopwatch.StartNew();

            try {
                conn = GetConnection(
                    plasticServer, bRetryWriteMethod, lz4BufferPool, connTimeoutMsec,
                    resolveCloudServer, ref creds, out trafficAtStart, out statsAtBegin, out bIsNewlyCreated);
            } catch (Exception ex) {
                mLog.ErrorFormat(
                    "Exception obtaining connection to {0}. {1}", plasticServer.OriginalUrl, ex.Message);
                if (conn != null) conn.Cancel();
                throw;
            }

            try {
                do {
                    swLoopAux.RestartIfNotRunning();

                    // Bytes written before this pass. The difference after serializing is the
                    // count the server is told to discard on a version exception.
                    int writtenBytesBegin = conn.GetWriter().GetWrittenBytes();

                    // A new connection first gets the full call context; afterwards only
                    // differences against the record are sent.
                    if (bIsNewlyCreated) {
                        SendCallContextOnConnectionCreation(
                            plasticServer, creds, conn, ctxMsgNotSupException);

                        bIsNewlyCreated = false;
                    }

                    if (changes == null)
                        changes = GetChangesInCallContext(creds, conn);

                    SerializeChangesInCallContext(
                        conn.ProtocolVersion, plasticServer, conn.GetWriter(), changes,
                        ctxChgNotSupExceptions, mCtxMsgVersionSupport);

                    WriteMethod(method, conn.ProtocolVersion, conn.GetWriter());

                    msg.Serialize(conn.GetWriter());
                    // Serialization time excludes time spent sending on the socket and compressing
                    // since the call began. For example, 50 ms elapsed with 20 ms of sending and 5
                    // ms of compressing adds 25 ms.
                    methodTotalMsec += swLoopAux.Stop()
                        - (conn.GetSentMsec() - statsAtBegin.SentMsec)
                        - (GetLz4Times.FromWriterCompressMsec(conn.GetWriter()) - statsAtBegin.CompressMsec);

                    // The request is flushed before any read, because the server cannot reply to
                    // bytes still held in the writer.
                    conn.GetWriter().Flush();

                    bool bIsMethodSent = true;
                    byte negotiateActiveDirectoryResponse = 0xFF;

                    // For version 1 of the GetSeid message, an Active Directory handshake comes
                    // between the request and the response code. If the server's first byte is not
                    // the expected one, that byte is used as the response code instead of reading
                    // another.
                    if (method == PlasticMethods.GetSeid
                        && ((GetSEIDMessage)msg).Version == 1
                    ) {
                        bIsMethodSent = NegotiateActiveDirectory(
                            conn.GetReader(), conn.GetWriter(),
                            negotiateActiveDirectory, out negotiateActiveDirectoryResponse);
                    }

                    byte responseCode = bIsMethodSent ?
                        SafeReadByteResponseCode(conn.GetReader(), plasticServer, method) : 
                        negotiateActiveDirectoryResponse;

                    // On success the response body is deserialized. Time spent receiving and
                    // decompressing is subtracted from the response-time figure in the same way as
                    // for serialization.
                    if (IsSuccessfulResponse(responseCode)) {
                        PlasticStopwatch swUnMshl = PlasticStopwatch.StartNew();
                        long recvMsecBegin = conn.GetRecvMsec();
                        long uncompressMsecBegin = GetLz4Times.FromWriterUncompressMsec(conn.GetWriter());

                        SafeDeserializeResponse(
                            conn.GetReader(), responseCode, response, plasticServer, method);
                        methodRoundTripMsec += swUnMshl.Stop()
                            - (conn.GetRecvMsec() - recvMsecBegin)
                            - (GetLz4Times.FromWriterUncompressMsec(conn.GetWriter()) - uncompressMsecBegin);

                        return;
                    }

                    // A failure code means the next bytes hold a serialized exception, which is
                    // decoded with this connection's protocol version.
                    Exception responseException = SafeDeserializeException(
                        responseCode, conn.ProtocolVersion, conn.GetReader(), plasticServer, method);

                    if (IsVersionException(responseException)) {
                        mLog.DebugFormat(
                            "Version exception invoking {0}. {1}", method, responseException.Message);
                        // Version exceptions are thrown by Plastic Pipe 3 servers. Or
                        // a Plastic Pipe 4 server indicating Pipe 3 protocol version.
                        // Rising the version exception by a Pipe 4, so the Pipe 4 client that is
                        // making the request is aware of the situation (for example, changing the
                        // server address. That way can stick the valid address into the cache.

                        if (StreamStack.ContainsSslStream(conn.GetReader())) {
                            // In this case, the client has over a stream the SslStream.
                            // This Stream will non let send the message to discard output,
                            // or to retry the current request. So, the only thing we can
                            // do here is closing the conn and rise the exception to the
                            // caller. This situation should not happen very often, since
                            // Plastic SCM pipes support the SslStream.
                            conn.Cancel();
                            throw responseException;
                        }

                        // The client will receive back the error message, but some other
                        // information was sent to the server, and the server will continue
                        // sending return codes. All from the next messages should be discarded,
                        // until some message is received ok.

                        SendMessageToDiscardPendingInput(
                            conn.GetWriter(), conn.GetWriter().GetWrittenBytes() - writtenBytesBegin);

                        // Flushed at once so the discard request reaches the server before
                        // anything sent on the next pass.
                        conn.GetWriter().Flush();

                        if (responseException is CmCallContextChangeVersionNotSupportedException) {
                            // We need to retry this method without sending the context. And
                            // we need to provide correct version for that context change message.
                            ctxChgNotSupExceptions.Add(
                                responseException as CmCallContextChangeVersionNotSupportedException);
                            continue;
                        }

                        if (responseException is CmCallContextMessageVersionNotSupportedException) {
                            // We need to retry this method, sending the call context, but with
                            // an older message version.
                            bIsNewlyCreated = true;
                            ctxMsgNotSupException = responseException as CmCallContextMessageVersionNotSupportedException;
                            continue;
                        }
                        else {
                            // The exception is tagged with the method that was called before being
                            // thrown.
                            if (responseException is MethodVersionNotSupportedException) {
                                ((MethodVersionNotSupportedException)responseException).SetMethod(method);
                                throw responseException;
                            }
                            else {
                                // On protocol version 0 the server reports the one-byte legacy
                                // method code. A mismatch with the client's converted code is only
                                // logged, and the exception thrown carries the client's full
                                // method number.
                                if (conn.ProtocolVersion == 0 &&
                                    responseException is MethodNotFoundException) {
                                    ushort methodNotFoundByServer =
                                    ((MethodNotFoundException)responseException).MethodNotFound;

                                    PlasticMethodsVersion0 clientMethod;

                                    if (!ConvertPlasticMethods.TryToVersion0(method, out clientMethod) ||
                                        (byte)clientMethod != methodNotFoundByServer) {
                                            mLog.ErrorFormat(
                                                "The method not found received by the server '{0}' is not " +
                                                "the one sent by the client '{1}'.",
                                                methodNotFoundByServer, (ushort)(byte)clientMethod);
                                    }

                                    throw new MethodNotFoundException((ushort)method);
                                }
                            }
                        }
                    }
                    else {
                        // The connection is cancelled before the exception reaches
                        // SendAndWaitWithRetry, which reports the migration and repeats the call.
                        if (responseException is CmOrganizationMigratedException) {
                            conn.Cancel();
                            throw responseException;
                        }
                    }

                    // Any other server exception, and any version exception not handled above,
                    // ends the attempt and goes to the retry logic.
                    throw responseException;
                } while (true);
            }
            catch (IOException ex) {
                // I/O errors that CodiceKnownError recognises for this connection are replaced by
                // its recoverable exception; all others propagate unchanged.
                if (CodiceKnownError.IsKnownRecoverableException(ex, conn, out CodiceKnownError exKnownError)) {
                    throw exKnownError;
                }
                throw;
            }
            finally {
                // Runs on success and failure alike. conn is not null here, because a failed
                // GetConnection rethrows before this try begins.
                mTotalTraffic.EndCall(conn, trafficAtStart);

                // The logged fields are differences between the start and end snapshots: bytes and
                // milliseconds sent and received, whole-attempt time, serialization time, response
                // time, and compression plus decompression time.
                CallStats statsAtEnd = CallStatsFromConnection(conn);

                mCallLog.DebugFormat(
                    "protocol:{0, -12} sec:{1,-4} sentb:{2, 8}|sendt:{3, 4}|recb:{4,8}|rect:{5,4}|"+
                    "prt:{6,8}|sert:{7,4}|dest:{8,4}|zip:{9,4}|{10,16}|{11}",
                    "plasticproto", plasticServer.Protocol,
                    statsAtEnd.SentBytes - statsAtBegin.SentBytes, statsAtEnd.SentMsec - statsAtBegin.SentMsec,
                    statsAtEnd.RecvBytes - statsAtBegin.RecvBytes, statsAtEnd.RecvMsec - statsAtBegin.RecvMsec,
                    swLoop.Stop(), methodTotalMsec, methodRoundTripMsec,
                    statsAtEnd.CompressMsec - statsAtBegin.CompressMsec + statsAtEnd.UncompressMsec - statsAtBegin.UncompressMsec,
                    plasticServer.OriginalUrl, method);

                // The connection is released on every path, including after Cancel.
                conn.Release();
                statsAtBegin = statsAtEnd;
            }
        }

        /// <summary>
        /// Protocol versions above 0 get the method as a two-byte number. Version 0 gets a one-byte
        /// legacy code, and a method with no legacy code throws MethodNotFoundException.
        /// </summary>
        static void WriteMethod(
            PlasticMethods method, byte protocolVersion, PlasticBinaryWriter writer)
        {
            if (protocolVersion > 0) {
                writer.WriteUInt16((ushort)method);
                return;
            }

            // for backwards compatibility, as Pipe3 outputs the exception, and we
            // are sending the first message to discard output.

            PlasticMethodsVersion0 code;

            if (ConvertPlasticMethods.TryToVersion0(method, out code)) {
                writer.WriteByte((byte)code);
            }
            else throw new MethodNotFoundException((ushort)method);
        }

        /// <summary>
        /// Only the top bit decides. 0x05 &gt;&gt; 7 is 0, a success, while 0x85 &gt;&gt; 7 is 1, a
        /// failure whose body is a serialized exception.
        /// </summary>
        static bool IsSuccessfulResponse(byte responseCode)
        {
            // successful response starts with 0 in the most significant bit
            return ((responseCode >> 7) == 0);
        }

        /// <summary>
        /// SendAndWait treats these as negotiation results: it asks the server to discard pending
        /// input before deciding whether to retry or to throw.
        /// </summary>
        static bool IsVersionException(Exception e)
        {
            // This exceptions are thrown by Plastic Pipes 3 and 4 servers while
            // the version is being negotiated, at the begining of a connection or
            // when changing from version 4 to version 3 of the Plastic Pipe protocol.
            return ((e is MethodVersionNotSupportedException) ||
                    (e is MethodNotFoundException) ||
                    (e is CmCallContextChangeVersionNotSupportedException) ||
                    (e is CmCallContextMessageVersionNotSupportedException));
        }

        /// <summary>
        /// Logs the inner exception's message as well, then rethrows the original exception
        /// unchanged.
        /// </summary>
        byte SafeReadByteResponseCode(
            PlasticBinaryReader reader, PlasticServer plasticServer, PlasticMethods method)
        {
            try {
                return reader.ReadByte();
            } catch (Exception ex) {
                string info = ex.Message;
                if (ex.InnerException != null) {
                    info += " - Inner Exception = " + ex.InnerException.Message;
                }

                mLog.ErrorFormat(
                    "There was a problem reading response code for {0} from {1}. {2}",
                    method.ToString(), plasticServer.OriginalUrl, info);
                throw;
            }
        }

        /// <summary>
        /// The response code's low four bits are pushed back as the first byte the response reads.
        /// For example, code 0x23 gives 0x03, and the upper bits are not passed on.
        /// </summary>
        void SafeDeserializeResponse(
            PlasticBinaryReader reader, byte responseCode, INetworkMessage response,
            PlasticServer plasticServer, PlasticMethods method)
        {
            try {
                reader.AddPeekByte((byte)(responseCode & 0x0F));
                response.Deserialize(reader);
            } catch (Exception ex) {
                mLog.ErrorFormat(
                    "There was a problem deserializing method response for {0} from {1}. {2}",
                    method.ToString(), plasticServer.OriginalUrl, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Decoding uses both the response code and the protocol version; a failure while decoding
        /// is logged and rethrown.
        /// </summary>
        static Exception SafeDeserializeException(
            byte responseCode, byte protocolVersion,
            PlasticBinaryReader reader, PlasticServer plasticServer, PlasticMethods method)
        {
            try {
                return ExceptionSerialization.DeserializeErrorResponse(
                    responseCode, protocolVersion, reader);
            } catch (Exception ex) {
                mLog.ErrorFormat(
                    "There was a problem deserializing exception response for {0} from {1}. {2}",
                    method.ToString(), plasticServer.OriginalUrl, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Pooled connections are returned as they are, with bIsNewlyCreated false. New ones are
        /// first set up with SSL or plain capability negotiation. The traffic and stats snapshots
        /// are taken before any negotiation, so negotiation bytes count toward this call.
        /// </summary>
        IPlasticProtocolClientConnection GetConnection(
            PlasticServer plasticServer, bool bRetryWriteMethod,
            FlexibleBufferPool lz4BufferPool, int connTimeoutMillisec,
            IResolveCloudServer resolveCloudServer,
            ref Credentials creds, out Traffic trafficAtStart,
            out CallStats callStatsAtStart, out bool bIsNewlyCreated)
        {
            IPlasticProtocolClientConnection conn = DoGetConnection(
                plasticServer, mConnectionCreator, connTimeoutMillisec, resolveCloudServer, ref creds);

            callStatsAtStart = CallStatsFromConnection(conn);

            trafficAtStart = mTotalTraffic.BeginCall(conn);

            if (!conn.IsNewlyCreated()) {
                if (bRetryWriteMethod) {
                    // This can happen if the method before fails (with a retriable I/O exception,
                    // removing the connection from the pool) and the retry imediatily launches,
                    // and gets some connection stored in the pool. Won't happen often, lets retry
                    // again.
                    mLog.InfoFormat(
                        "Trying to connect to {0} with RetryWrite set obtained an existing connection. " +
                        "Will cancel it and retry again",
                        plasticServer.OriginalUrl);

                    conn.Cancel();

                    // A SocketException with TryAgain sends the attempt back to the retry loop,
                    // which decides whether to try again.
                    throw new SocketException((int)SocketError.TryAgain);
                }

                bIsNewlyCreated = false;

                return conn;
            }

            if (UseSsl(plasticServer)) {
                StartSslConnection(
                    plasticServer, bRetryWriteMethod, lz4BufferPool,
                    connTimeoutMillisec, resolveCloudServer, ref conn, ref creds);
            }
            else {
                CapabilityNegotiation.Negotiate(
                    plasticServer, conn, bRetryWriteMethod, lz4BufferPool);
            }

            bIsNewlyCreated = true;

            return conn;
        }

        /// <summary>
        /// For cloud servers the resolver's host and port are written into the server object in
        /// place, and non-null credentials it returns replace the caller's through ref. A failed
        /// resolution throws CmException carrying the resolver's error. The pool must return a
        /// protocol connection; any other kind is released and rejected.
        /// </summary>
        static IPlasticProtocolClientConnection DoGetConnection(
            PlasticServer plasticServer, IConnectionCreator connCreator,
            int connTimeoutMillisec, IResolveCloudServer resolveCloudServer, ref Credentials creds)
        {
            if (resolveCloudServer != null &&
                plasticServer.IsCloud) {
                if (!resolveCloudServer.TryResolve(
                        plasticServer, out string host, out int port, out Credentials newCreds, out string error)) {
                    throw new CmException("CANT_RESOLVE_REGION_FOR_CLOUD_ORGANIZATION",
                        plasticServer.OriginalUrl, error);
                }

                plasticServer.SetHostAndPortForCloudServer(host, port);

                if (newCreds != null)
                    creds = newCreds;
            }

            IClientConnection conn = ClientConnectionPool.GetConnection(
                plasticServer, connCreator, connTimeoutMillisec);

            if (!(conn is IPlasticProtocolClientConnection)) {
                conn.Release();
                throw new Exception(
                    string.Format("Unable to create a Plastic Protocol connection to {0}",
                    plasticServer.OriginalUrl));
            }

            return conn as IPlasticProtocolClientConnection;
        }

        /// <summary>
        /// The discard request is the fixed InputDiscarder sequence followed by the byte count as a
        /// 64-bit integer.
        /// </summary>
        static void SendMessageToDiscardPendingInput(PlasticBinaryWriter writer, long bytesToDiscard)
        {
            writer.WriteBytes(InputDiscarder.DiscardSequence);
            writer.WriteInt64(bytesToDiscard);

            mLog.DebugFormat("SendMessageToDiscardPendingInput - {0} bytes", bytesToDiscard);
        }

        /// <summary>
        /// Only the protocol names "ssl" and "sudt" use SSL; "quic" and every other name do not.
        /// </summary>
        static bool UseSsl(PlasticServer plasticServer)
        {
            if (plasticServer.Protocol == "quic") return false;

            return (plasticServer.Protocol == "ssl" || plasticServer.Protocol == "sudt");
        }

        /// <summary>
        /// The message version is chosen in this order: the maximum from a version exception just
        /// received (which is also cached for the server), then a version cached from earlier
        /// connections, then the creator's default. What was sent is recorded on the connection for
        /// later comparisons by GetChangesInCallContext.
        /// </summary>
        void SendCallContextOnConnectionCreation(
            PlasticServer server, Credentials creds, IPlasticProtocolClientConnection conn,
            CmCallContextMessageVersionNotSupportedException ctxVersionException)
        {
            ICmCallContextMessage ctxMsg = mCtxMsgCreator.CreateCtxMsg();

            ctxMsg.Initialize(
                CmCallContext.Current.GetCurrentTransaction(),
                CmEnvironment.MachineName, server.Organization,
                CmCallContext.ForTransport.GetSecurityContext(), creds,
                CmCallContext.Current.GetVersion(), mAssemblyVersion,
                CmCallContext.ForTransport.GetImportAuthor());

            if (ctxVersionException != null) {
                ctxMsg.SetVersion(ctxVersionException.MaxVersionSupported);

                if (mCtxMsgVersionSupport != null) {
                    mCtxMsgVersionSupport.SetCallContextMsgSupportedVersion(
                        server, ctxVersionException.MaxVersionSupported);
                }
            }
            else {
                if (mCtxMsgVersionSupport != null) {
                    byte supportedVersion;

                    // if there is information about version supported by this server
                    // in previous connections, lets start sending from that one
                    if (mCtxMsgVersionSupport.GetCallContextMsgSupportedVersion(
                            server, out supportedVersion)) {
                        ctxMsg.SetVersion(supportedVersion);
                    }
                }
            }

            ctxMsg.Serialize(conn.GetWriter());

            mLog.Debug("CmCallContext sent to server on connection creation");

            conn.SetCallContextSentToServer(
                ctxMsg.CurrentTransaction, ctxMsg.SecurityCtx, ctxMsg.UserCredentials,
                ctxMsg.ImportAuthor);
        }

        /// <summary>
        /// Each changed item yields a change message and updates the record right away, in the
        /// order transaction, security context, credentials. A second call on the same connection
        /// therefore returns an empty list unless the ambient context changes again.
        /// </summary>
        List<ICtxChangeMsg> GetChangesInCallContext(
            Credentials creds, IPlasticProtocolClientConnection conn)
        {
            List<ICtxChangeMsg> changes = new List<ICtxChangeMsg>();

            if (conn.GetCallContext().TransactionChanged()) {
                ITransactionCtxChange transactionCtx = mCtxMsgCreator.CreateTransCtxChangeMsg();
                transactionCtx.SetTransactionId(CmCallContext.Current.GetCurrentTransaction());

                mLog.InfoFormat(
                    "CmCallContext CurrentTransaction changed and will be sent to server {0}",
                    transactionCtx.GetTransactionId());

                conn.GetCallContext().Update(transactionCtx.GetTransactionId());
                changes.Add(transactionCtx);
            }

            if (conn.GetCallContext().SecurityCtxChanged()) {
                ISecCtxChange securityCtx = mCtxMsgCreator.CreateSecurityCtxChangeMsg();
                securityCtx.SetSecurityCtx(
                    CmCallContext.ForTransport.GetSecurityContext(), CmCallContext.ForTransport.GetImportAuthor());

                mLog.InfoFormat(
                    "CmCallContext SecurityCtx changed and will be sent to server [{0}]. Author: [{1}]",
                    securityCtx.GetSecurityCtx(), CmCallContext.ForTransport.GetImportAuthor());

                conn.GetCallContext().Update(securityCtx.GetSecurityCtx(), securityCtx.GetImportAuthor());
                changes.Add(securityCtx);
            }

            // Credentials come from the caller, possibly replaced by the cloud resolver, and not
            // from the ambient context.
            if (conn.GetCallContext().CredentialsChanged(creds)) {
                ICredsCtxChange credsCtx = mCtxMsgCreator.CreateCredsCtxChangeMsg();
                credsCtx.SetUserCredentials(creds);

                mLog.InfoFormat(
                    "CmCallContext UserCredentials changed and will be sent to server {0} {1}",
                    credsCtx.GetUserCredentials().Mode, credsCtx.GetUserCredentials().User.Data);

                conn.GetCallContext().Update(credsCtx.GetUserCredentials());
                changes.Add(credsCtx);
            }

            return changes;
        }

        /// <summary>
        /// Each change is framed as its own ChangeInCallContext method code plus a change-type byte
        /// ahead of its body. Versions follow the same order of choice as the full context message.
        /// An empty list writes nothing.
        /// </summary>
        static void SerializeChangesInCallContext(
            byte protocolVersion, PlasticServer server, PlasticBinaryWriter writer,
            List<ICtxChangeMsg> changes, List<CmCallContextChangeVersionNotSupportedException> exceptions,
            ICallCtxMsgVersionSupportedByServer ctxMsgVersionSupport)
        {
            foreach (ICtxChangeMsg change in changes) {
                WriteMethod(PlasticMethods.ChangeInCallContext, protocolVersion, writer);
                writer.WriteByte((byte)change.GetType());

                CmCallContextChangeVersionNotSupportedException communicatedException =
                    CmCallContextChangeVersionNotSupportedException.Get(change.GetType(), exceptions);

                if (communicatedException != null) {
                    change.SetVersion(communicatedException.MaxVersionSupported);

                    if (ctxMsgVersionSupport != null)
                        ctxMsgVersionSupport.SetChgMsgSupportedVersion(
                            server, change.GetType(), communicatedException.MaxVersionSupported);
                }
                else {
                    byte supportedVersion;

                    // if there is information about version supported by this server
                    // in previous connections, lets start sending from that one
                    if (ctxMsgVersionSupport != null &&
                        ctxMsgVersionSupport.GetChgMsgSupportedVersion(
                            server, change.GetType(), out supportedVersion)) {
                        change.SetVersion(supportedVersion);
                    }
                }

                change.Serialize(writer);
            }
        }

        /// <summary>
        /// Snapshot of a connection's cumulative counters; the figures for one call are end minus
        /// start.
        /// </summary>
        internal struct CallStats
        {
            internal long SentBytes;
            internal long RecvBytes;
            internal long SentMsec;
            internal long RecvMsec;
            internal long CompressMsec;
            internal long UncompressMsec;
        }

        static CallStats CallStatsFromConnection(IPlasticProtocolClientConnection conn)
        {
            CallStats result;

            result.SentBytes = conn.GetSentBytes();
            result.RecvBytes = conn.GetRecvBytes();
            result.SentMsec = conn.GetSentMsec();
            result.RecvMsec = conn.GetRecvMsec();

            GetLz4Times.FromWriter(
                conn.GetWriter(), out result.CompressMsec, out result.UncompressMsec);

            return result;
        }

        /// <summary>
        /// Reads the first byte after the request. On a mismatch it returns false and hands that
        /// byte back through readByte, and SendAndWait then uses it as the response code. On a
        /// match, authentication runs over the reader's inner stream. The wrapper is closed even if
        /// authentication throws, and the inner stream stays open for the real response code.
        /// </summary>
        static bool NegotiateActiveDirectory(
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer,
            INegotiateActiveDirectory negotiateActiveDirectory,
            out byte readByte)
        {
            mLog.Info("Going to do ActiveDirectory validation during GetSEID");

            readByte = reader.ReadByte();
            //GetSEIDMSGActiveDirectorySupported
            if (readByte != 40) {
                mLog.Error("Failed to negotiate Active Directory authentication with the server");
                return false;
            }

            negotiateActiveDirectory.CreateStream(reader.GetInnerStream(), true);

            try {
                negotiateActiveDirectory.AuthenticateAsClient();
                negotiateActiveDirectory.WriteByte(0x7);
            } finally {
                negotiateActiveDirectory.CloseStream();
            }

            mLog.Info("ActiveDirectory negotiated ok during GetSEID");

            return true;
        }

        /// <summary>
        /// Picks the SSL setup from the cached mode. With Unknown, remoting SSL is tried first. On
        /// StartSslException the connection is cancelled, a fresh one is taken and upgraded from
        /// TCP, and the working mode is cached. conn and creds are passed by ref because this
        /// fallback replaces the connection and may re-resolve cloud credentials.
        /// </summary>
        void StartSslConnection(
            PlasticServer plasticServer, bool bRetryWriteMethod,
            FlexibleBufferPool lz4BufferPool, int connTimeoutMillisec,
            IResolveCloudServer resolveCloudServer, ref IPlasticProtocolClientConnection conn, ref Credentials creds)
        {
            switch (GetSslSupportedByServer(mSslSupport, plasticServer)) {
                case SslSupportedByServer.RemotingSsl:
                    StartRemotingSsl(
                        plasticServer, conn, bRetryWriteMethod, lz4BufferPool);
                    break;

                case SslSupportedByServer.UpgradeToSsl:
                    CapabilityNegotiation.NegotiateStartSsl(
                        plasticServer, conn, bRetryWriteMethod, lz4BufferPool);
                    break;

                case SslSupportedByServer.Unknown:
                    // negotiate first with remoting ssl
                    try {
                        StartRemotingSsl(
                            plasticServer, conn, bRetryWriteMethod, lz4BufferPool);

                        SetSslSupportedByServer(
                            mSslSupport, plasticServer, SslSupportedByServer.RemotingSsl);
                    } catch (StartSsl.StartSslException) {
                        mLog.ErrorFormat(
                            "Failed to negotiate remoting SSL with {0}. Will try starting a TCP " +
                            "connection then switching to SSL",
                            plasticServer.OriginalUrl);

                        conn.Cancel();

                        // grab a new pure TCP connection and UpgradeToSsl
                        conn = DoGetConnection(plasticServer, mConnectionCreator,
                                               connTimeoutMillisec, resolveCloudServer, ref creds);

                        // A pooled connection is already negotiated, so it is used as it is and no
                        // mode is cached.
                        if (!conn.IsNewlyCreated()) {
                            // a connection was created from another thread during previous
                            // capability negotiation.
                            break;
                        }

                        try {
                            // upgrades to SSL from a just created TCP connection
                            CapabilityNegotiation.NegotiateStartSsl(
                                plasticServer, 
                                conn, bRetryWriteMethod, 
                                lz4BufferPool);
                        }
                        catch(StartSsl.StartSslException) {
                            conn.Cancel();
                            throw;
                        }
                        
                        SetSslSupportedByServer(
                            mSslSupport, 
                            plasticServer,
                            SslSupportedByServer.UpgradeToSsl);
                    }

                    break;
            }
        }

        /// <summary>
        /// The order matters: capabilities are negotiated over the stacked SSL stream, not over the
        /// raw connection.
        /// </summary>
        void StartRemotingSsl(
            PlasticServer plasticServer, IPlasticProtocolClientConnection conn,
            bool bRetryWriteMethod, FlexibleBufferPool lz4BufferPool)
        {
            // stack SSL over TCP...
            conn.StackStream(s => StartSsl.Start(plasticServer, s));

            // ...and negotiate capabilities
            CapabilityNegotiation.Negotiate(
                plasticServer, conn, bRetryWriteMethod, lz4BufferPool);
        }

        /// <summary>
        /// Null support yields Unknown, so each new SSL connection probes again; setting a mode
        /// with null support does nothing.
        /// </summary>
        static SslSupportedByServer GetSslSupportedByServer(ISslSupportByServer support, PlasticServer server)
        {
            if (support == null) return SslSupportedByServer.Unknown;
            
            return support.Get(server);
        }

        static void SetSslSupportedByServer(ISslSupportByServer support, PlasticServer server, SslSupportedByServer supportedByServer)
        {
            if (support == null) return;
            
            support.Set(server, supportedByServer);
        }
        
        /// <summary>
        /// Minor revision of this assembly's version, sent in every full call-context message.
        /// </summary>
        static short mAssemblyVersion =
            typeof(ClientTransport).Assembly.GetName().Version.MinorRevision;

        /// <summary>
        /// Builds the standard Wake-on-LAN magic packet, six 0xFF bytes followed by the target MAC
        /// repeated 16 times (102 bytes for a 6-byte MAC), and broadcasts it over UDP to port 9.
        /// </summary>
        static class SendWakeOnLan
        {
            internal static void Send(PhysicalAddress target)
            {
                IEnumerable<byte> header = Enumerable.Repeat((byte)0xFF, 6);
                IEnumerable<byte> data = Enumerable.Repeat(target.GetAddressBytes(), 16).SelectMany(mac => mac);

                byte[] magicPacket = header.Concat(data).ToArray();

                List<IPAddress> localIPs = GetLocalAddresses();

                // Each local IPv4 address is tried as the source in turn until one send succeeds;
                // failures are logged and the next address is tried. With no usable address
                // nothing is sent and no error is raised.
                foreach (IPAddress ip in localIPs) {
                    // Port 0 lets the system choose the source port; only the source address is
                    // fixed.
                    using (var client = new UdpClient(new IPEndPoint(ip, 0))) {
                        try {
                            client.Send(magicPacket, magicPacket.Length, new IPEndPoint(IPAddress.Broadcast, 9));
                            break;
                        } catch (Exception) {
                            // if the local IP is not in the right subnet, this will throw an exception
                            // see https://stackoverflow.com/a/28025760 for more info
                            mLog.WarnFormat("Error trying to send magic packet to {0} from {1}", target, ip);
                        }
                    }
                }
            }

            /// <summary>
            /// Keeps only adapters that are up and not loopback, and only their IPv4 unicast
            /// addresses.
            /// </summary>
            static List<IPAddress> GetLocalAddresses()
            {
                List<IPAddress> localIPs = new List<IPAddress>();

                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
                    if (adapter.OperationalStatus != OperationalStatus.Up) {
                        continue;
                    }

                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback) {
                        continue;
                    }

                    foreach (UnicastIPAddressInformation ipInfo in adapter.GetIPProperties().UnicastAddresses) {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork) {
                            localIPs.Add(ipInfo.Address);
                        }
                    }
                }

                return localIPs;
            }
        }

        /// <summary>
        /// Thin wrapper over NegotiateStream. CreateStream must run before the other members, which
        /// all use the single stream it stores.
        /// </summary>
        public class ClientSideNegotiateActiveDirectory : INegotiateActiveDirectory
        {
            void INegotiateActiveDirectory.CreateStream(Stream innerStream, bool leaveInnerStreamOpen)
            {
                mNegotiateStream = new NegotiateStream(innerStream, leaveInnerStreamOpen);
            }

            void INegotiateActiveDirectory.AuthenticateAsClient()
            {
                mNegotiateStream.AuthenticateAsClient();
            }

            void INegotiateActiveDirectory.WriteByte(byte b)
            {
                mNegotiateStream.WriteByte(b);
            }

            void INegotiateActiveDirectory.CloseStream()
            {
                mNegotiateStream.Close();
            }

            NegotiateStream mNegotiateStream = null;
        }


        /// <summary>
        /// mCallLog receives the per-call traffic line from SendAndWait; mLog receives everything
        /// else.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");
        static readonly ILog mCallLog = LogManager.GetLogger("ChannelCall");

        readonly IConnectionCreator mConnectionCreator;
        readonly CodiceDNS mDnsNameToIp;
        readonly ISslSupportByServer mSslSupport;
        readonly FlexibleBufferPool mLz4BufferPool;

        ICallCtxMsgObjCreator mCtxMsgCreator;
        readonly ICallCtxMsgVersionSupportedByServer mCtxMsgVersionSupport;

        readonly INegotiateActiveDirectory mNegotiateActiveDirectory;
        readonly int mConnTimeoutMsec;

        /// <summary>
        /// Shared by every call on this instance. BeginCall and EndCall bracket each call so that
        /// GetSentBytes and GetRecvBytes can report totals.
        /// </summary>
        PlasticPipe.Client.ClientTransportTotalTraffic mTotalTraffic = new PlasticPipe.Client.ClientTransportTotalTraffic();

        readonly IResolveCloudServer mResolveCloudServer;

        bool mbIsInMethodRetryForTesting = false;
    }
}
