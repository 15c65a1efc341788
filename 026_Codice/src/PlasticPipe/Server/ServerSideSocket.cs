/*
 * Wraps an accepted socket in the server's socket interface, giving each instance an id from a
 * counter shared by all instances. CreateNetworkStream builds a stream stack with a
 * traffic-counting layer over the raw network stream, and the byte and time counters and the
 * protocol name read from that stack. Because of this, it must be called before any of those
 * methods. It also answers liveness checks, caches the client address, and can shorten the receive
 * timeout and restore it to the value read at construction.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Codice.LogWrapper;

namespace PlasticPipe.Server
{
    public class ServerSideSocket : IServerSideSocket
    {
        public ServerSideSocket(Socket socket)
        {
            mSocket = socket;

            // Interlocked keeps ids unique across threads; the first socket gets 1.
            mSocketId = Interlocked.Increment(ref ConnectionCount);

            mDefaultReceiveTimeout = mSocket.ReceiveTimeout;
        }

        void IServerSideSocket.BeginReceive(
            byte[] buffer, AsyncCallback OnMessageReceived)
        {
            // Asks for zero bytes, so the callback only signals that data is waiting and leaves it
            // on the socket for the stream to read.
            mSocket.BeginReceive(buffer, 0, 0,
                SocketFlags.None, OnMessageReceived, null);
        }

        void IServerSideSocket.EndReceive(IAsyncResult ar, out SocketError errorCode)
        {
            mSocket.EndReceive(ar, out errorCode);
        }

        bool IServerSideSocket.IsAlive()
        {
            if (mIsClosed)
                return false;

            // A read poll that succeeds while no bytes are available means the peer closed the
            // connection.
            bool bPoll = mSocket.Poll(0, SelectMode.SelectRead);
            bool bAvailable = (mSocket.Available == 0);

            if ((bPoll && bAvailable))
                return false;

            return true;
        }

        /// <summary>
        /// The address is cached after the first successful lookup; if RemoteEndPoint is not an
        /// IPEndPoint, null is returned and nothing is cached.
        /// </summary>
        IPAddress IServerSideSocket.GetClientAddress()
        {
            if (mIPAddress != null)
                return mIPAddress;

            IPEndPoint ipe = mSocket.RemoteEndPoint as IPEndPoint;

            if (ipe == null)
                return null;

            mIPAddress = ipe.Address;
            return ipe.Address;
        }

        /// <summary>
        /// Returns "address:port", or an empty string when the endpoint is not IP or cannot be
        /// read.
        /// </summary>
        string IServerSideSocket.GetLocalEndPoint()
        {
            try
            {
                var localEndPoint = mSocket.LocalEndPoint as IPEndPoint;
                if (localEndPoint == null)
                    return string.Empty;

                return string.Format("{0}:{1}", localEndPoint.Address, localEndPoint.Port);
            }
            catch(Exception ex)
            {
                mLog.ErrorFormat("Can't retrieve local end point. {0}", ex.Message);
                return string.Empty;
            }
        }

        StreamStack IServerSideSocket.CreateNetworkStream()
        {
            mStreamStack = new StreamStack();
            mStreamStack.Stack(
                new NetworkStream(mSocket));

            // The counting layer wraps the current top of the stack, so traffic is measured on the
            // raw network bytes.
            mTrafficStream = new TrafficControlStream(
                mStreamStack.Top());

            mStreamStack.Stack(
                mTrafficStream);

            return mStreamStack;
        }

        long IServerSideSocket.GetReadBytes()
        {
            return mTrafficStream.GetReadBytes();
        }

        long IServerSideSocket.GetWrittenBytes()
        {
            return mTrafficStream.GetWrittenBytes();
        }

        long IServerSideSocket.GetReadTime()
        {
            return mTrafficStream.GetReadTime();
        }

        long IServerSideSocket.GetWriteTime()
        {
            return mTrafficStream.GetWriteTime();
        }

        /// <summary>
        /// The flag makes repeated calls do nothing and makes IsAlive report false afterwards.
        /// </summary>
        void IServerSideSocket.Close()
        {
            if (mIsClosed)
                return;

            mIsClosed = true;

            mSocket.Close();
        }

        /// <summary>
        /// Reports "tcp/" plus the SSL protocol when the stack holds an SslStream, and "tcp"
        /// otherwise.
        /// </summary>
        string IServerSideSocket.GetUnderlyingProtocol()
        {
            System.Net.Security.SslStream sslStream =
                mStreamStack.GetStream(typeof(System.Net.Security.SslStream))
                    as System.Net.Security.SslStream;

            return sslStream == null ? "tcp" : "tcp/" + sslStream.SslProtocol;
        }

        long IServerSideSocket.GetSocketId()
        {
            return mSocketId;
        }

        internal void SetSmallReceiveTimeout()
        {
            // Timeout in milliseconds; RestoreReceiveTimeout puts back the value the socket had
            // when this wrapper was created.
            mSocket.ReceiveTimeout = 50;
        }

        internal void RestoreReceiveTimeout()
        {
            mSocket.ReceiveTimeout = mDefaultReceiveTimeout;
        }

        StreamStack mStreamStack;
        TrafficControlStream mTrafficStream;

        readonly Socket mSocket;

        IPAddress mIPAddress = null;

        bool mIsClosed = false;

        readonly int mDefaultReceiveTimeout;

        readonly long mSocketId;

        static long ConnectionCount = 0;
        static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");
    }
}
