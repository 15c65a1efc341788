/*
 * Creates client connections to plastic servers and wraps them as PlasticProtoSocketConnection
 * objects, which pooled callers read and write through a stack of streams. CreateConnection
 * chooses a tube connection or a TCP socket, resolving the host through the injected DNS resolver.
 * TCP connections get a buffered layer; tube connections get an SSL layer under the buffer. Each
 * connection keeps its stream stack with a traffic-counting stream near the bottom, a reader and
 * writer built when first asked for, the call context last sent to the server, and its pool for
 * release and cancel.
 */
using System;

using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

using PlasticPipe.Client;
using static PlasticPipe.PlasticProtocol.Client.ClientTransport;
using PlasticPipe.Tube;

namespace PlasticPipe.PlasticProtocol.Client
{
    public class ConnectionCreator : IConnectionCreator
    {
        public ConnectionCreator(DnsResolveNameToIp dnsNameToIp)
        {
            mDnsNameToIp = dnsNameToIp;
        }

        #region Implementation of IConnectionCreator members

        /// <summary>
        /// Only "plastic" and "ssl" produce a TCP connection, and both take the same path, with no
        /// SSL layer added at this point; udt, sudt, quic and any other protocol throw
        /// NotSupportedException.
        /// </summary>
        IClientConnection IConnectionCreator.CreateConnection(
            PlasticServer plasticServer,
            HostConnectionPool pool,
            int connTimeoutMillisec)
        {
            int start = Environment.TickCount;

            try
            {
                // Tube servers are checked before the protocol switch, so their protocol string is
                // never examined.
                if (plasticServer.IsTube)
                    return ConnectToTube(plasticServer, pool, connTimeoutMillisec);

                IClientConnection result;

                switch (plasticServer.Protocol)
                {
                    case "plastic":
                    case "ssl":
                        result = ConnectToTcpServer(plasticServer.Host, plasticServer.Port, pool, connTimeoutMillisec);
                        break;
                    case "udt":
                    case "sudt":
                        throw new System.NotSupportedException("UDT and SUDT are not supported in this build");
                    case "quic":
                        throw new System.NotSupportedException("QUIC protocol is not supported in this build");

                    default:
                        throw new System.NotSupportedException(
                            string.Format("Can't talk protocol '{0}'", plasticServer.Protocol));
                }

                mLog.DebugFormat("Create connection to {0} took {1} ms", plasticServer.OriginalUrl, Environment.TickCount - start);

                return result;
            }
            catch (Exception)
            {
                // Failures are logged with the elapsed time and rethrown unchanged.
                mLog.DebugFormat(
                    "Failed to create connection to {0}. {1} ms", plasticServer.OriginalUrl, Environment.TickCount - start);

                throw;
            }
        }

        #endregion

        IClientConnection ConnectToTcpServer(
            string host,
            int port,
            HostConnectionPool pool,
            int connTimeoutMillisec)
        {
            // The resolved IP is used to connect, while the original host name is passed along for
            // the fast-path check and error messages.
            ReusableTcpClient tcpClient = ReusableTcpClient.ConnectTo(
                mDnsNameToIp.Resolve(host), port, host, connTimeoutMillisec);

            return PlasticProtoSocketConnection.Create(pool, new ReusableTcpClientAdapter(tcpClient),
                tcpClient.GetStream());
        }

        IClientConnection ConnectToTube(
            PlasticServer plasticServer,
            HostConnectionPool pool,
            int connTimeoutMillisec)
        {
            string remoteHost;

            // The tube helper returns the remote host name, which is then passed to the SSL client
            // connect.
            ReusableTcpClient tcpClient = TubeDataConnection.CreateTubeDataConnection(
                plasticServer, connTimeoutMillisec, mDnsNameToIp, out remoteHost);

            return PlasticProtoSocketConnection.CreateSsl(pool, new ReusableTcpClientAdapter(tcpClient),
                tcpClient.GetStream(), remoteHost);
        }

        readonly DnsResolveNameToIp mDnsNameToIp;

        #region ISocket adapter classes

        public sealed class PlasticProtoSocketConnection : IPlasticProtocolClientConnection
        {
            /// <summary>
            /// Lets the connection close and probe its socket without depending on TcpClient.
            /// </summary>
            public interface ISocket
            {
                void Close();
                bool IsAlive();
            }

            byte IPlasticProtocolClientConnection.ProtocolVersion
            {
                get { return mProtocolVersion; }
                set { mProtocolVersion = value; }
            }

            public static PlasticProtoSocketConnection Create(
                HostConnectionPool pool,
                ISocket socket,
                System.IO.Stream networkStream)
            {
                PlasticProtoSocketConnection conn = new PlasticProtoSocketConnection(pool, socket, networkStream);

                // Stack order after Create, from the bottom up: network stream, traffic control
                // stream, then a buffered stream of 2 MiB from the shared pool.
                conn.mStreamStack.Stack(
                    PlasticBufferedStream.WithBufferPool(conn.mStreamStack.Top(),
                        FlexibleBufferPool.Shared,
                        2 * 1024 * 1024));

                return conn;
            }

            internal static PlasticProtoSocketConnection CreateSsl(
                HostConnectionPool pool,
                ISocket socket,
                System.IO.Stream networkStream,
                string remoteHost)
            {
                PlasticProtoSocketConnection conn = new PlasticProtoSocketConnection(pool, socket, networkStream);

                int tickCount = Environment.TickCount;

                // SSL goes above the traffic control stream and below the buffer.
                conn.mStreamStack.Stack(
                    ConnectClientSsl.Connect(conn.mStreamStack.Top(), remoteHost, false));

                conn.mStreamStack.Stack(
                    PlasticBufferedStream.WithBufferPool(conn.mStreamStack.Top(),
                        FlexibleBufferPool.Shared,
                        2 * 1024 * 1024));

                // Milliseconds spent establishing SSL and adding the buffer.
                conn.mAuthSslTime = Environment.TickCount - tickCount;

                return conn;
            }

            bool IPlasticProtocolClientConnection.IsNewlyCreated()
            {
                // Returns true only on the first call for a connection and false on every later
                // call.
                bool isNewlyCreated = mbNewlyCreated;
                mbNewlyCreated = false;
                return isNewlyCreated;
            }

            void IPlasticProtocolClientConnection.SetCallContextSentToServer(
                Guid currentTransaction,
                Codice.CM.Common.CmCallContext.SecurityContext securityCtx,
                Codice.CM.Common.Credentials creds,
                string importAuthor)
            {
                // Replaces the whole record at once; the field is volatile, so readers on other
                // threads see the new reference.
                mCtxSentToServer = new CallContextDataSentToServer(
                    currentTransaction, securityCtx, creds, importAuthor);
            }

            CallContextDataSentToServer IPlasticProtocolClientConnection.GetCallContext()
            {
                return mCtxSentToServer;
            }

            /// <summary>
            /// Inserts a new layer below the buffered stream. If the top is the buffered stream, it
            /// is released and removed, the new stream wraps what is left, and a fresh 2 MiB buffer
            /// goes back on top. For example, a stack of network, traffic and buffer becomes
            /// network, traffic, LZ4 and buffer when LZ4 is added. The cached reader and writer are
            /// dropped so that the next GetReader or GetWriter builds them over the new stack.
            /// </summary>
            void IPlasticProtocolClientConnection.StackStream(
                Func<System.IO.Stream, System.IO.Stream> createStreamAction)
            {
                bool bStreamUnstacked = false;

                if (mStreamStack.Top() is PlasticBufferedStream)
                {
                    ((PlasticBufferedStream)mStreamStack.Top()).EnsureBufferReleased();
                    mStreamStack.Unstack();
                    bStreamUnstacked = true;
                }

                System.IO.Stream newStream = createStreamAction(mStreamStack.Top());
                mStreamStack.Stack(newStream);

                if (bStreamUnstacked)
                {
                    mStreamStack.Stack(
                            PlasticBufferedStream.WithBufferPool(newStream,
                                FlexibleBufferPool.Shared,
                                2 * 1024 * 1024));
                }

                mReader = null;
                mWriter = null;
            }

            PlasticBinaryReader IPlasticProtocolClientConnection.GetReader()
            {
                // Created on demand over the whole stack and kept until the next StackStream.
                if (mReader == null)
                    mReader = new PlasticBinaryReader(mStreamStack);

                return mReader;
            }

            PlasticBinaryWriter IPlasticProtocolClientConnection.GetWriter()
            {
                if (mWriter == null)
                    mWriter = new PlasticBinaryWriter(mStreamStack);

                return mWriter;
            }

            void IClientConnection.SetControlTime(DateTime controlTime)
            {
                mControlTime = controlTime;
            }

            DateTime IClientConnection.GetControlTime()
            {
                return mControlTime;
            }

            bool IClientConnection.IsAlive()
            {
                // A canceled connection reports dead even if its socket is still open.
                return !mCanceled && mSocket.IsAlive();
            }

            void IClientConnection.Release()
            {
                // A canceled connection has already gone through the pool's cancel path, so it is
                // not released back to the pool.
                if (mCanceled)
                    return;

                mPool.ReleaseConnection(this);
            }

            void IClientConnection.Cancel()
            {
                // The pool is told before the flag is set.
                mPool.CancelConnection(this);
                mCanceled = true;
            }

            void IClientConnection.Close()
            {
                // EnsureBufferReleased runs on the buffered stream before the stack is closed, and
                // the socket is closed last.
                if (mStreamStack != null)
                {
                    PlasticBufferedStream plasticStream = mStreamStack.GetStream(
                        typeof(PlasticBufferedStream)) as PlasticBufferedStream;

                    if (plasticStream != null)
                        plasticStream.EnsureBufferReleased();

                    mStreamStack.Close();
                }

                if (mSocket == null)
                    return;

                mSocket.Close();
            }

            long IClientConnection.GetSentBytes()
            {
                // The counters come from the traffic control stream, which lies directly above the
                // raw network stream, so any SSL or LZ4 layer writes through it and it sees their
                // output.
                return mTrafficControlStream.GetWrittenBytes();
            }

            long IClientConnection.GetRecvBytes()
            {
                return mTrafficControlStream.GetReadBytes();
            }

            long IClientConnection.GetSentMsec()
            {
                return mTrafficControlStream.GetWriteTime();
            }

            long IClientConnection.GetRecvMsec()
            {
                return mTrafficControlStream.GetReadTime();
            }

            PlasticProtoSocketConnection(
                HostConnectionPool pool,
                ISocket socket,
                System.IO.Stream networkStream)
            {
                // Control time starts at creation; callers can change it later through
                // SetControlTime.
                mPool = pool;
                mSocket = socket;
                mControlTime = DateTime.Now;

                mStreamStack = new StreamStack();
                mStreamStack.Stack(networkStream);
                // The traffic control stream wraps the raw network stream directly and is kept in
                // its own field for the byte and time counters.
                mStreamStack.Stack(new TrafficControlStream(networkStream));

                mTrafficControlStream = mStreamStack.Top() as TrafficControlStream;
            }

            /// <summary>
            /// True until IsNewlyCreated is first called.
            /// </summary>
            volatile bool mbNewlyCreated = true;

            volatile ClientTransport.CallContextDataSentToServer mCtxSentToServer;

            bool mCanceled = false;

            const byte CURRENT_PROTOCOL_VERSION = (byte)1;

            int mAuthSslTime = 0;

            HostConnectionPool mPool;

            DateTime mControlTime;

            ISocket mSocket;

            PlasticBinaryReader mReader;
            PlasticBinaryWriter mWriter;

            readonly StreamStack mStreamStack;
            readonly TrafficControlStream mTrafficControlStream;

            /// <summary>
            /// Starts at 1 and may be lowered during negotiation to the server's version.
            /// </summary>
            volatile byte mProtocolVersion = CURRENT_PROTOCOL_VERSION;
        }

        /// <summary>
        /// Forwards Close and IsAlive to a ReusableTcpClient, where IsAlive is the zero-wait poll
        /// check.
        /// </summary>
        public class ReusableTcpClientAdapter : PlasticProtoSocketConnection.ISocket
        {
            public ReusableTcpClientAdapter(ReusableTcpClient client)
            {
                mClient = client;
            }

            #region Implementation of PlasticProtoSocketConnection.ISocket members

            void PlasticProtoSocketConnection.ISocket.Close()
            {
                mClient.Close();
            }

            bool PlasticProtoSocketConnection.ISocket.IsAlive()
            {
                return mClient.IsAlive();
            }

            #endregion

            readonly ReusableTcpClient mClient;
        }

        #endregion

        static readonly ILog mLog = LogManager.GetLogger("ConnectionCreator");
    }
}
