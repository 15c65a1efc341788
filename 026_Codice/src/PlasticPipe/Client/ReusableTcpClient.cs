/*
 * Opens a TCP connection to a plastic server, with or without a connect timeout, and turns on TCP
 * keep-alive probes. ConnectTo builds the client and, for local-only servers, enables the fast
 * path before connecting. It then connects, either blocking or through ConnectWithTimeout, sets
 * keep-alive and records the host. IsAlive gives a zero-wait liveness check that the connection
 * adapter uses.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticPipe.Client
{
    public class ReusableTcpClient : TcpClient
    {
        internal string Host { get { return mHost; } }

        /// <summary>
        /// Throws if the connection fails; with a nonzero timeout, an attempt that times out closes
        /// the client and throws PlasticTimeoutSocketException.
        /// </summary>
        public static ReusableTcpClient ConnectTo(
            IPAddress ipAddress,
            int port,
            string host,
            int connTimeoutMillisec)
        {
            ReusableTcpClient client = new ReusableTcpClient();

            // The fast path is set on the socket before any connect call is made.
            if (BuildPlasticServer.IsLocalOnlyServer(host))
                EnableTcpFastPath.Enable(client.Client);

            // A timeout of zero means a plain blocking Connect that relies on the system's own
            // timeout.
            if (connTimeoutMillisec == 0)
                client.Connect(ipAddress, port);
            else
                client.ConnectWithTimeout(ipAddress, port, host, connTimeoutMillisec);

            client.KeepAlive();

            client.mHost = host;

            return client;
        }

        public bool IsAlive()
        {
            // Poll with SelectRead reports true when data is waiting or when the peer has closed
            // or reset the connection, so this returns false in both cases and true only when
            // there is nothing to read.
            return !Client.Poll(0, SelectMode.SelectRead);
        }

        void KeepAlive()
        {
            try
            {
                // http://stackoverflow.com/questions/18750301/tcpclient-reconnect-on-wifi-failure
                // http://msdn.microsoft.com/es-es/library/system.net.sockets.tcpclient.client.aspx
                // http://msdn.microsoft.com/es-es/library/dd877220.aspx
                // http://msdn.microsoft.com/es-es/library/system.net.sockets.socket.ioc%28v=vs.110%29.aspx
                byte[] inOptionValues = GetKeepAliveOptions(true, 30000, 15000);
                // The output buffer is one 4-byte integer; its contents are not used afterwards.
                byte[] outOptionValues = BitConverter.GetBytes(0);
                Client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, outOptionValues);
            }
            catch (Exception ex)
            {
                // A failure to set keep-alive is only logged; the connection is returned without
                // it.
                mLog.WarnFormat("Keep alive cannot be set because it's not supported. Error:{0} {1}",
                    ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the 12-byte keep-alive structure: three 32-bit unsigned fields in machine byte
        /// order, holding on/off, idle time and probe interval in milliseconds. With the values
        /// passed above, probes start after 30000 ms of idleness and repeat every 15000 ms.
        /// </summary>
        byte[] GetKeepAliveOptions(bool enabled, int keepAliveTime, int keepAliveInterval)
        {
            byte[] buffer = new byte[12];
            BitConverter.GetBytes((UInt32)(enabled ? 1UL : 0UL)).CopyTo(buffer, 0);
            BitConverter.GetBytes((UInt32)keepAliveTime).CopyTo(buffer, 4);
            BitConverter.GetBytes((UInt32)keepAliveInterval).CopyTo(buffer, 8);
            return buffer;
        }

        void ConnectWithTimeout(
            IPAddress ipAddress,
            int port,
            string host,
            int timeout)
        {
            // The address is replaced with loopback only on Mac, and only for the literal host
            // "localhost".
            if (PlatformIdentifier.IsMac())
            {
                // 127.0.0.1 is the loopback address in all platforms. In mono, IPAddress.Loopback is "0.0.0.0".
                if (host == "localhost")
                    ipAddress = IPAddress.Loopback;
            }
            // Start tick, used to report the elapsed time in the timeout message.
            int tickCount = Environment.TickCount;

            IAsyncResult connResult = BeginConnect(
                ipAddress, port, null, null);

            // WaitOne returns false when the timeout expires first; the connect attempt is not
            // waited on any further.
            bool isConnected = connResult.AsyncWaitHandle.WaitOne(timeout, true);

            // EndConnect is called only after the wait handle signals, and it rethrows any socket
            // error from the attempt.
            if (isConnected)
                EndConnect(connResult);

            // Covers both a timeout and an attempt that completed but failed; the client is closed
            // before throwing so the socket is not left open.
            if (!Connected)
            {
                Close();

                string msg = string.Format("Failed to connect to {0}:{1} within the {2} ms timeout. " +
                    "To increase the timeout, set SocketConnectTimeoutMillisec in client.conf. " +
                    "If the timeout happens during push/pull, configure server.conf.",
                host, port, (Environment.TickCount - tickCount));

                mLog.Error(msg);

                throw new PlasticTimeoutSocketException(msg);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("ConnectionCreator");
        string mHost;

        /// <summary>
        /// A SocketException with error code 10060, the Winsock connection-timed-out code, whose
        /// Message is replaced by the formatted text.
        /// </summary>
        class PlasticTimeoutSocketException : SocketException
        {
            string mMessage;
            public override string Message { get { return mMessage; } }

            public PlasticTimeoutSocketException(string message) : base(10060)
            {
                mMessage = message;
            }
        }
    }
}
