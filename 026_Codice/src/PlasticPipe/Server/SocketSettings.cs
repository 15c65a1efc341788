/*
 * Configures server-side sockets from a SocketSettings instance. ApplyToSocket sets the TCP-level
 * Debug option and a zero-second linger on every socket. It then passes each of the four
 * configurable values through SetSocketOption.Set. Set skips a value of -1 so the operating system
 * default stays in place. Otherwise it writes the socket property, reads it back and logs a debug
 * line when the two differ; a mismatch never throws.
 */
using System.Net.Sockets;

using Codice.LogWrapper;

namespace PlasticPipe.Server
{
    public class SocketSettings
    {
        /// <summary>
        /// Receive timeout in milliseconds, 10000 by default. The send timeout and both buffer
        /// sizes default to -1, which leaves the system value untouched.
        /// </summary>
        public int ReceiveTimeout = 10000;

        public int SendTimeout = -1;

        /// <summary>
        /// Buffer sizes are in bytes and are applied only when set to something other than -1.
        /// </summary>
        public int ReceiveBufferSize = -1;

        public int SendBufferSize = -1;

        internal static void ApplyToSocket(Socket socket, SocketSettings socketSettings)
        {
            socket.SetSocketOption(
                SocketOptionLevel.Tcp,
                SocketOptionName.Debug,
                1);

            // Linger enabled with zero seconds makes closing the socket reset the connection at
            // once and discard any unsent data instead of waiting for it to drain.
            var socketLinger = new LingerOption(true, 0/*seconds*/);

            socket.SetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.Linger,
                socketLinger);

            // Each option is applied on its own, so a value the platform adjusts for one option
            // does not stop the ones after it.
            SetSocketOption.Set(
                socket,
                PlasticPipe.Server.SocketSettings.SetSocketOption.Option.SendTimeout,
                socketSettings.SendTimeout);

            SetSocketOption.Set(
                socket,
                PlasticPipe.Server.SocketSettings.SetSocketOption.Option.ReceiveTimeout,
                socketSettings.ReceiveTimeout);

            SetSocketOption.Set(
                socket,
                PlasticPipe.Server.SocketSettings.SetSocketOption.Option.SendBufferSize,
                socketSettings.SendBufferSize);

            SetSocketOption.Set(
                socket,
                PlasticPipe.Server.SocketSettings.SetSocketOption.Option.ReceiveBufferSize,
                socketSettings.ReceiveBufferSize);
        }

        static class SetSocketOption
        {
            internal enum Option
            {
                SendTimeout,
                ReceiveTimeout,
                SendBufferSize,
                ReceiveBufferSize,
            }

            internal static void Set(
                Socket socket,
                Option option,
                int value)
            {
                //-1 means default system value
                if (value == -1)
                    return;

                int currentValueInSocket = -1;

                switch (option)
                {
                    case Option.SendTimeout:
                        socket.SendTimeout = value;
                        currentValueInSocket = socket.SendTimeout;
                        break;
                    case Option.ReceiveTimeout:
                        socket.ReceiveTimeout = value;
                        currentValueInSocket = socket.ReceiveTimeout;
                        break;
                    case Option.SendBufferSize:
                        socket.SendBufferSize = value;
                        currentValueInSocket = socket.SendBufferSize;
                        break;
                    case Option.ReceiveBufferSize:
                        socket.ReceiveBufferSize = value;
                        currentValueInSocket = socket.ReceiveBufferSize;
                        break;
                }

                // The read-back catches values the platform changes. For example, a requested
                // buffer size may come back rounded or scaled. This only produces a debug log
                // line, so the caller is never told.
                if (currentValueInSocket != value)
                {
                    mLog.DebugFormat(
                        "Error setting {0} to socket. Tried to set {1} but value is {2}",
                        option.ToString(),
                        value,
                        currentValueInSocket);
                }
            }

            static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");
        }

    }

}
