/*
 * Runs the server side of connection setup once the client's capabilities message has been read,
 * settling the protocol version and optionally adding SSL and LZ4 layers to the stream stack. When
 * the client asks to skip negotiation, its version is accepted directly. Otherwise SSL is started
 * if the client requested it, the server sends its own commands (forced SSL, LZ4, then a finish
 * marker), and then it answers client commands until one carries the finish flag. Because SSL and
 * LZ4 push new streams onto the StreamStack, the reader and writer are passed by ref and replaced
 * with ones built over the new top. The protocol version is lowered to the client's when the
 * client's is lower.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

using PlasticPipe.PlasticProtocol.Lz4;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server
{
    public static class CapabilityNegotiation
    {
        /// <summary>
        /// The order matters: client-requested SSL comes first so that later exchanges are
        /// encrypted, and the server's commands are fully sent before client commands are read.
        /// bRetryWriteMethod reports whether the client sent ServerActivateRetryWrite.
        /// </summary>
        public static void Negotiate(
            StreamStack st,
            ref PlasticBinaryReader reader,
            ref PlasticBinaryWriter writer,
            ClientCapabilitiesMessage clientCapabilities,
            FlexibleBufferPool lz4BufferPool,
            string clientAddress,
            X509Certificate cert,
            IEnforceSslForClient enforceSsl,
            ref byte protocolVersion,
            out bool bRetryWriteMethod)
        {
            bRetryWriteMethod = false;
            byte clientProtocolVersion = clientCapabilities.GetVersion();

            // No bytes are exchanged on this path; for example, with server version 5 a client at
            // 4 gets 4 and a client at 6 is refused.
            if (clientCapabilities.SkipNegotiation())
            {
                if (clientProtocolVersion == protocolVersion)
                    return;

                if (clientProtocolVersion > protocolVersion)
                {
                    throw new NotSupportedException(
                        "Newer client protocol version not allower using SkipNegotiation");
                }

                mLog.DebugFormat(
                    "Protocol version set to client {0} version [{1}] without negotiation.",
                    protocolVersion, clientAddress, clientProtocolVersion);

                protocolVersion = clientProtocolVersion;
                return;
            }

            if (clientCapabilities.StartSsl())
            {
                // A client that asks for SSL is refused when the server has no certificate.
                if (cert == null)
                    throw new Exception(
                        "Client requires SSL but no certificate available");

                ProcessStartSslCapability(st, ref reader, ref writer, cert);
            }

            // Before anything else is sent, a client newer than the server is given two unbuffered
            // bytes, and negotiation then continues so the client can propose a version it
            // supports.
            if (clientProtocolVersion > protocolVersion)
            {
                mLog.DebugFormat(
                    "The Plastic Protocol version [{0}] sent by the client [{1}] is not supported by this server. " +
                    "Will send the client the max supported version by the server [{2}].",
                    clientProtocolVersion, clientAddress, protocolVersion);

                SendSupportedVersion(writer, clientAddress);
            }

            NegotiateServerCommands(
                st, ref reader, ref writer,
                clientAddress, cert, enforceSsl,
                clientCapabilities,
                lz4BufferPool);

            NegotiateClientCommands(
                reader, writer,
                clientAddress, protocolVersion,
                ref clientProtocolVersion,
                out bRetryWriteMethod);

            // For example, with server version 5 a client that negotiates 4 sets the version to 4,
            // while a client at 6 leaves it at 5.
            if (clientProtocolVersion >= protocolVersion)
                return;

            mLog.DebugFormat(
                "The server Plastic Protocol version [{0}] is not supported by the client [{1}]. The server will use the client version [{2}].",
                protocolVersion, clientAddress, clientProtocolVersion);

            protocolVersion = clientProtocolVersion;
        }

        static void ProcessStartSslCapability(
            StreamStack st,
            ref PlasticBinaryReader reader,
            ref PlasticBinaryWriter writer,
            X509Certificate cert)
        {
            StartSslAsServer(st, cert, out reader, out writer);
        }

        /// <summary>
        /// Forced SSL is considered only when the client did not already start SSL, and LZ4 is
        /// offered only when a buffer pool was given. The closing NoCommand with the finish flag
        /// goes through a non-buffered writer so it reaches the client at once.
        /// </summary>
        static void NegotiateServerCommands(
            StreamStack st,
            ref PlasticBinaryReader reader,
            ref PlasticBinaryWriter writer,
            string clientAddress,
            X509Certificate cert,
            IEnforceSslForClient enforceSsl,
            ClientCapabilitiesMessage clientCapabilities,
            FlexibleBufferPool lz4BufferPool)
        {
            if (!clientCapabilities.StartSsl())
                AskClientToStartSsl(
                    st, ref reader, ref writer,
                    clientAddress, cert, enforceSsl);

            if (lz4BufferPool != null)
                AskClientToStartLz4(
                    st, ref reader, ref writer,
                    clientCapabilities,
                    lz4BufferPool);

            PlasticBinaryWriter nonBufferedWriter = StreamStack.GetNonBufferedWriter(writer);

            nonBufferedWriter.WriteByte(
                NegotiationCommand.SetFinishFlag(NegotiationCommand.Command.NoCommand));

            nonBufferedWriter.Flush();
        }

        static void AskClientToStartLz4(
            StreamStack st,
            ref PlasticBinaryReader reader,
            ref PlasticBinaryWriter writer,
            ClientCapabilitiesMessage clientCapabilities,
            FlexibleBufferPool lz4BufferPool)
        {
            // Byte 6 is the offer and the client must answer 7 through the new stack, which means
            // its reply is already LZ4-framed.
            if (!clientCapabilities.SupportsLz4())
                return;

            writer.WriteByte(6);
            writer.Flush();

            // Any bytes already buffered arrived before the switch and would be lost when the
            // buffered layer is removed, so they abort the negotiation. The layer is unstacked so
            // LZ4 sits directly on the stream below, and a new 2 MB buffered layer goes on top of
            // it.
            if (st.Top() is PlasticBufferedStream)
            {
                if ((st.Top() as PlasticBufferedStream).GetBufferedBytesLeftToRead() > 0)
                {
                    throw new Exception(
                        "LZ4 negotiation aborted, there are bytes pending to be read");
                }

                (st.Top() as PlasticBufferedStream).EnsureBufferReleased();
                st.Unstack();
            }

            PlasticLz4Stream lz4 = new PlasticLz4Stream(st.Top(), lz4BufferPool);

            st.Stack(lz4);
            st.Stack(PlasticBufferedStream.WithBufferPool(
                lz4, FlexibleBufferPool.Shared, 2097152));

            reader = new PlasticBinaryReader(st);
            writer = new PlasticBinaryWriter(st);

            byte resp = reader.ReadByte();
            if (resp != 7)
            {
                throw new Exception("LZ4 negotiation failed");
            }
        }

        static void AskClientToStartSsl(
            StreamStack st,
            ref PlasticBinaryReader reader,
            ref PlasticBinaryWriter writer,
            string clientAddress,
            X509Certificate cert,
            IEnforceSslForClient enforceSsl)
        {
            // SSL is forced only when a policy exists and it matches this client's address; the
            // server writes byte 4 and then starts the handshake.
            if (enforceSsl == null)
                return;

            if (!enforceSsl.Match(clientAddress))
                return;

            writer.WriteByte(4);
            writer.Flush();

            try
            {
                StartSslAsServer(st, cert, out reader, out writer);
            }

            catch (IOException ex)
            {
                // The failure is logged with the client address and rethrown, so the connection
                // does not continue.
                mLog.ErrorFormat(
            "Error trying to force SSL to client {0}. Connection will be rejected. Error: {1}.",
                    clientAddress, ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Reads one command byte at a time until one carries the finish flag; a command may read
        /// an argument and write a flushed reply. NoCommand does nothing, so a NoCommand with the
        /// flag simply ends the loop.
        /// </summary>
        static void NegotiateClientCommands(
            PlasticBinaryReader reader,
            PlasticBinaryWriter writer,
            string clientAddress,
            byte serverProtocolVersion,
            ref byte clientProtocolVersion,
            out bool bRetryWriteMethod)
        {
            bRetryWriteMethod = false;
            byte clientCommand;

            do
            {
                clientCommand = reader.ReadByte();

                switch (NegotiationCommand.GetCommand(clientCommand))
                {
                    case NegotiationCommand.Command.NoCommand:
                        break;

                    case NegotiationCommand.Command.SupportsCommand:
                        {
                            byte commandToCheck = reader.ReadByte();
                            // Replies whether the server accepts the command byte the client asked
                            // about.
                            writer.WriteBool(NegotiationCommand.IsValidClientCommand(commandToCheck));
                            writer.Flush();
                            break;
                        }

                    case NegotiationCommand.Command.ServerActivateRetryWrite:
                        bRetryWriteMethod = true;
                        break;

                    case NegotiationCommand.Command.NegotiateProtocolVersion:
                        {
                            // The client's version is recorded and the server replies with its
                            // own; the caller then settles on the lower of the two.
                            clientProtocolVersion = reader.ReadByte();
                            writer.WriteByte(serverProtocolVersion);
                            writer.Flush();
                            break;
                        }

                    case NegotiationCommand.Command.Error:
                        {
                            string msg = reader.ReadString();
                            throw new Exception(string.Format(
                                "Error happened during connection negotiation with client {0}. {1}",
                                clientAddress, msg));
                        }

                    // An unknown command is reported to the client before throwing, so both ends
                    // stop negotiating.
                    default:
                        string errorMsg = string.Format(
                            "The command [{0}] received from client [{1}] is not supported by this server",
                            clientCommand, clientAddress);

                        SendErrorMessage(writer, errorMsg);

                        throw new Exception(errorMsg);
                }
            }
            while (!NegotiationCommand.IsDone(clientCommand));
        }

        /// <summary>
        /// The handshake requires no client certificate and does not check certificate revocation.
        /// A 2 MB buffered layer is then stacked over the SSL stream, and the new reader and writer
        /// read through both.
        /// </summary>
        static void StartSslAsServer(
            StreamStack st,
            X509Certificate cert,
            out PlasticBinaryReader reader,
            out PlasticBinaryWriter writer)
        {
            SslStream ssl = st.CreateSslStream();

            ssl.AuthenticateAsServer(
                cert,
                false,
                EnableSslProtocols.All,
                false);

            mLog.DebugFormat("Negotiated SSL connection using protocol {0}",
                ssl.SslProtocol);

            st.Stack(ssl);
            st.Stack(PlasticBufferedStream.WithBufferPool(
                st.Top(), FlexibleBufferPool.Shared, 2097152));

            reader = new PlasticBinaryReader(st);
            writer = new PlasticBinaryWriter(st);
        }

        static void SendErrorMessage(PlasticBinaryWriter writer, string errorMsg)
        {
            //the error is sent through a non-buffered writer so that the client
            //doesn't hang waiting for buffered data which is never flushed
            writer = StreamStack.GetNonBufferedWriter(writer);
            writer.WriteByte(NegotiationCommand.SetFinishFlag(NegotiationCommand.Command.Error));
            writer.WriteString(errorMsg);
            writer.Flush();
        }

        /// <summary>
        /// The two bytes go through a non-buffered writer so they are sent immediately; a failure
        /// is logged with the client address and rethrown.
        /// </summary>
        static void SendSupportedVersion(PlasticBinaryWriter writer, string clientAddress)
        {
            try
            {
                writer = StreamStack.GetNonBufferedWriter(writer);
                writer.WriteByte(2);
                writer.WriteByte(0);
                writer.Flush();
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error trying to send the max supported version to client {0}. {1}",
                    clientAddress, ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Decides from the client address whether the server forces SSL on that client.
        /// </summary>
        public interface IEnforceSslForClient
        {
            bool Match(string clientAddress);
        }

        static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");
    }
}
