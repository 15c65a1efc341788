/*
 * Runs the capability handshake that a client performs on a fresh connection before any regular
 * traffic. The client writes a capabilities message, then serves a loop of server commands. These
 * commands may stack SSL or LZ4 layers onto the connection, set the protocol version or ask
 * whether a command is supported. Last, the client sends its own command, a byte that carries the
 * finish flag. Negotiate is the plain path; NegotiateStartSsl asks for SSL up front, wraps the
 * stream before reading any server command, and also negotiates the protocol version.
 */
using System;
using System.IO;

using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

using PlasticPipe.PlasticProtocol.Lz4;
using PlasticPipe.PlasticProtocol.Messages;
using static PlasticPipe.PlasticProtocol.Client.ClientTransport;

namespace PlasticPipe.PlasticProtocol.Client
{
    public static class CapabilityNegotiation
    {
        /// <summary>
        /// Thrown when the server's negotiation byte cannot be read.
        /// </summary>
        public class CannotNegotiateException : Exception
        {
            public CannotNegotiateException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Switches for tests: the first sends a capabilities message with SkipNegotiation and
        /// returns at once; the second adds a final flush after negotiation.
        /// </summary>
        public static bool SkipNegotiationForNUnitTests = false;
        public static bool FlushNegotiationForNUnitTests = false;

        public static void Negotiate(
            PlasticServer server,
            IPlasticProtocolClientConnection conn,
            bool bRetryWriteMethod,
            FlexibleBufferPool lz4BufferPool)
        {
            // The message is written but not flushed here, and no server command is read.
            if (SkipNegotiationForNUnitTests)
            {
                ClientCapabilitiesMessage msg = ClientCapabilitiesMessage.CreateForClient.Create(
                    conn.ProtocolVersion,
                    ClientCapabilitiesMessage.BasicClientCapabilities.SkipNegotiation,
                    ClientCapabilitiesMessage.ZipOptions.None);
                msg.Write(conn.GetWriter());

                return;
            }

            ClientCapabilitiesMessage.ZipOptions zipOptions = ClientCapabilitiesMessage.ZipOptions.None;

            // LZ4 is offered only when a buffer pool is given; the server later confirms it with
            // ClientPleaseStartLz4.
            if (lz4BufferPool != null)
                zipOptions = ClientCapabilitiesMessage.ZipOptions.Lz4;

            ClientCapabilitiesMessage clientCapMsg = ClientCapabilitiesMessage.CreateForClient.Create(
                conn.ProtocolVersion,
                ClientCapabilitiesMessage.BasicClientCapabilities.None,
                zipOptions);

            clientCapMsg.Write(conn.GetWriter());
            // The flush has to come before reading; otherwise the message could stay in the
            // buffered layer while the client blocks waiting for the server's reply.
            conn.GetWriter().Flush();

            NegotiateServerCommands(server, conn, lz4BufferPool);

            // The final client command byte is written here but flushed only when
            // FlushNegotiationForNUnitTests is set.
            NegotiateClientCommands(
                server, bRetryWriteMethod, conn.GetReader(), conn.GetWriter());

            if (FlushNegotiationForNUnitTests)
            {
                conn.GetWriter().Flush();
            }
        }

        public static void NegotiateStartSsl(
            PlasticServer server,
            IPlasticProtocolClientConnection conn,
            bool bRetryWriteMethod,
            FlexibleBufferPool lz4BufferPool)
        {
            ClientCapabilitiesMessage.ZipOptions zipOptions = ClientCapabilitiesMessage.ZipOptions.None;

            if (lz4BufferPool != null)
                zipOptions = ClientCapabilitiesMessage.ZipOptions.Lz4;

            // The protocol version is sent as 0 here; the real version is agreed in
            // NegotiateProtocolVersion once SSL is up.
            ClientCapabilitiesMessage clientCapMsg =
                ClientCapabilitiesMessage.CreateForClient.Create((byte)0,
                ClientCapabilitiesMessage.BasicClientCapabilities.StartSsl,
                zipOptions);

            clientCapMsg.Write(conn.GetWriter());
            conn.GetWriter().Flush();

            // SSL wraps the connection right after the request is flushed and before any server
            // command is read, so everything after this point goes through the SSL layer.
            conn.StackStream((s) => { return StartSsl.Start(server, s); });

            NegotiateServerCommands(server, conn, lz4BufferPool);

            // Skipped when the version is already 0, for example after MaxVersionSupportedByServer
            // set it to 0.
            if (conn.ProtocolVersion > 0)
            {
                conn.ProtocolVersion =
                    NegotiateProtocolVersion(server, conn.GetReader(), conn.GetWriter(), conn.ProtocolVersion);
            }

            NegotiateClientCommands(
                server, bRetryWriteMethod, conn.GetReader(), conn.GetWriter());

            if (FlushNegotiationForNUnitTests)
            {
                conn.GetWriter().Flush();
            }
        }

        /// <summary>
        /// Reads and handles one command byte per pass until a byte carries the finish flag.
        /// GetCommand and IsDone read the same byte, so a command that carries the finish flag is
        /// still handled before the loop ends.
        /// </summary>
        static void NegotiateServerCommands(
            PlasticServer server,
            IPlasticProtocolClientConnection conn,
            FlexibleBufferPool lz4BufferPool)
        {
            byte commandByte = 0;

            do
            {
                try
                {
                    // Only a failed read of the command byte becomes CannotNegotiateException,
                    // which keeps the original message text.
                    commandByte = conn.GetReader().ReadByte();
                }
                catch (IOException ex)
                {
                    mLog.ErrorFormat("Error receiving negotiation command from server {0} after sending capabilities. " +
                       "Most likely the server does not support Plastic Protocol. {1}",
                       server.OriginalUrl, ex.Message);

                    throw new CannotNegotiateException(string.Format(
                       "Unable to negotiate connection with server {0}. Most likely the server does not support the new Plastic Protocol. {1}",
                       server.OriginalUrl, ex.Message));
                }

                NegotiationCommand.Command command = NegotiationCommand.GetCommand(commandByte);
                switch (command)
                {
                    case NegotiationCommand.Command.NoCommand:
                        break;

                    case NegotiationCommand.Command.Error:
                        // The server sends an error text; the connection is canceled and
                        // negotiation fails with that text.
                        string msg = conn.GetReader().ReadString();
                        string error = string.Format(
                            "Error happened during connection negotiation with server {0}. {1}", server.OriginalUrl, msg);
                        mLog.ErrorFormat(error);
                        if (conn != null)
                            conn.Cancel();
                        throw new Exception(error);

                    case NegotiationCommand.Command.MaxVersionSupportedByServer:
                        byte maxVersionSupported = conn.GetReader().ReadByte();
                        mLog.InfoFormat("Server said the maximum supported version is {0}", maxVersionSupported);
                        // Overwrites the client's version; NegotiateStartSsl may then lower it
                        // further.
                        conn.ProtocolVersion = maxVersionSupported;
                        break;

                    case NegotiationCommand.Command.SupportsCommand:
                        byte supportedCommandByte = conn.GetReader().ReadByte();
                        mLog.InfoFormat("Server asked if command {0} is supported", supportedCommandByte);
                        // The answer is a boolean that is flushed at once, so the server gets it
                        // before the next command byte is read.
                        conn.GetWriter().WriteBool(NegotiationCommand.IsValidServerCommand(supportedCommandByte));
                        conn.GetWriter().Flush();
                        break;

                    case NegotiationCommand.Command.ClientPleaseStartSsl:
                        mLog.InfoFormat("Server asked to switch to SSL");
                        // The SSL layer can be stacked on request partway through the loop; later
                        // reads in the loop go through it.
                        conn.StackStream((s) => { return StartSsl.Start(server, s); });
                        break;

                    case NegotiationCommand.Command.ClientPleaseStartLz4:
                        mLog.Info("Server confirms to use LZ4 compression");
                        // After stacking LZ4, the client acknowledges with FINISHED_NO_COMMAND and
                        // flushes, so the acknowledgment is written through the new LZ4 layer.
                        conn.StackStream((s) => { return new PlasticLz4Stream(s, lz4BufferPool); });
                        conn.GetWriter().WriteByte(FINISHED_NO_COMMAND);
                        conn.GetWriter().Flush();
                        break;

                    // Any other command cancels the connection and fails negotiation.
                    default:
                        string commandError = string.Format(
                            "Unknown command received from server {0}. {1}",
                            server.OriginalUrl, NegotiationCommand.GetCommand(commandByte));
                        mLog.ErrorFormat(commandError);
                        if (conn != null)
                            conn.Cancel();
                        throw new Exception(commandError);
                }
            } while (!NegotiationCommand.IsDone(commandByte));
        }

        /// <summary>
        /// Agrees on the lower of the two protocol versions: client 1 and server 2 give 1, and
        /// client 1 and server 0 give 0. A server that answers false to the support query is
        /// treated as version 0, and no versions are exchanged.
        /// </summary>
        static byte NegotiateProtocolVersion(
            PlasticServer server,
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer,
            byte clientProtocolVersion)
        {
            // Sending negotiation command
            writer.WriteByte(CLIENT_SUPPORTS_QUERY);

            writer.WriteByte(CLIENT_PROTOCOL_VERSION_SUPPORTED);

            writer.Flush();

            if (!reader.ReadBoolean())
            {
                mLog.InfoFormat(
                    "Server {0} doesn't support client protocol version negotiation. " +
                    "The server is an old server using version 0. Using protocol version 0.",
                    server.OriginalUrl);

                return 0;
            }

            // Once the server has confirmed support, the command byte is sent a second time,
            // followed by the client's version.
            writer.WriteByte(CLIENT_PROTOCOL_VERSION_SUPPORTED);

            writer.WriteByte(clientProtocolVersion);
            writer.Flush();

            byte serverProtocolVersion = reader.ReadByte();

            if (serverProtocolVersion >= clientProtocolVersion)
                return clientProtocolVersion;

            mLog.DebugFormat(
                "The server '{0}' is using an older protocol version [{1}]. The client will use the server protocol version.",
                 server.OriginalUrl, serverProtocolVersion);

            return serverProtocolVersion;
        }

        /// <summary>
        /// Writes the last client command, always with the finish flag set; when retry checking is
        /// off it is a plain finish byte.
        /// </summary>
        static void NegotiateClientCommands(
            PlasticServer server,
            bool bCheckServerSupportForWriteMethodRetry,
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer)
        {
            // This is the last negotiation command. Always send it.
            if (!bCheckServerSupportForWriteMethodRetry)
            {
                writer.WriteByte(NegotiationCommand.SetFinishFlag(
                    NegotiationCommand.Command.NoCommand));

                return;
            }

            // Query if the server supports retry on Write method.
            // If it does not support it, we cannot activate it (we will get an exception if we do so).
            writer.WriteByte(CLIENT_SUPPORTS_QUERY);

            writer.WriteByte(SUPPORTS_SERVER_ACTIVATE_RETRY_WRITE);

            writer.Flush();

            // Write retry was requested but the server does not support it, so negotiation throws
            // instead of continuing without retry.
            if (!reader.ReadBoolean())
            {
                throw new Exception(string.Format(
                    "Server {0} doesn't support write method retry using Plastic Protocol. " +
                    "The connection to the server failed but it can't be retried",
                    server.OriginalUrl));
            }

            // This final byte is not flushed here.
            writer.WriteByte(NegotiationCommand.SetFinishFlag(
                NegotiationCommand.Command.ServerActivateRetryWrite));
        }

        /// <summary>
        /// Single-byte command codes written to the wire during negotiation.
        /// </summary>
        const byte CLIENT_SUPPORTS_QUERY = 3;
        const byte SUPPORTS_SERVER_ACTIVATE_RETRY_WRITE = 5;
        const byte FINISHED_NO_COMMAND = 7;
        const byte CLIENT_PROTOCOL_VERSION_SUPPORTED = 8;

        static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");
    }
}
