/*
 * Encodes the bytes exchanged during connection negotiation. ClientCapabilitiesMessage is a
 * six-byte record: a byte the client sets to zero, a byte packing a 3-bit protocol version with
 * capability flags, a compression byte and three bytes the client sets to zero. Clients build it
 * with CreateForClient, and servers parse it from a buffer or a reader with CreateForServer.
 * NegotiationCommand keeps a command code in the low bits of a byte, uses bit 7 as a done flag,
 * and checks which codes each side may send.
 */
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ClientCapabilitiesMessage
    {
        /// <summary>
        /// The flags occupy bits 4 and 7, so they never overlap the version held in bits 0 to 2.
        /// </summary>
        [System.Flags]
        public enum BasicClientCapabilities : byte
        {
            None = 0,
            StartSsl = 1 << 4,
            SkipNegotiation = 1 << 7
        };

        [System.Flags]
        public enum ZipOptions : byte
        {
            None = 0,
            Lz4 = 1 << 0
        }

        internal bool SkipNegotiation()
        {
            return IsOptionSet(mBasicClientCapabilities, (byte)BasicClientCapabilities.SkipNegotiation);
        }

        internal bool StartSsl()
        {
            return IsOptionSet(mBasicClientCapabilities, (byte)BasicClientCapabilities.StartSsl);
        }

        /// <summary>
        /// Keeps only the low three bits, so a capabilities byte of 0x13 (StartSsl plus version 3)
        /// gives version 3.
        /// </summary>
        internal byte GetVersion()
        {
            return (byte)(mBasicClientCapabilities & VERSION_MASK);
        }

        internal bool SupportsLz4()
        {
            return IsOptionSet(mZipOptions, (byte)ZipOptions.Lz4);
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte(mZeroes);
            writer.WriteByte(mBasicClientCapabilities);
            writer.WriteByte(mZipOptions);
            writer.WriteByte(mFuture00);
            writer.WriteByte(mFuture01);
            writer.WriteByte(mFuture02);
        }

        /// <summary>
        /// True only when every bit of option is set in options; for example, options 0x90 with
        /// option 0x10 gives true.
        /// </summary>
        static bool IsOptionSet(byte options, byte option)
        {
            return (options & option) == option;
        }

        byte mZeroes;
        byte mBasicClientCapabilities;
        byte mZipOptions;

        byte mFuture00;
        byte mFuture01;
        byte mFuture02;

        const byte VERSION_MASK = (1 << 3) - 1;

        public static class CreateForServer
        {
            /// <summary>
            /// Expects at least six bytes; a shorter buffer makes the indexing throw.
            /// </summary>
            internal static ClientCapabilitiesMessage FromBuffer(byte[] buffer)
            {
                return new ClientCapabilitiesMessage()
                {
                    mZeroes = buffer[0],
                    mBasicClientCapabilities = buffer[1],
                    mZipOptions = buffer[2],
                    mFuture00 = buffer[3],
                    mFuture01 = buffer[4],
                    mFuture02 = buffer[5],
                };
            }

            /// <summary>
            /// Reads the six bytes in the same order Write emits them.
            /// </summary>
            public static ClientCapabilitiesMessage FromReader(PlasticBinaryReader reader)
            {
                return new ClientCapabilitiesMessage()
                {
                    mZeroes = reader.ReadByte(),
                    mBasicClientCapabilities = reader.ReadByte(),
                    mZipOptions = reader.ReadByte(),
                    mFuture00 = reader.ReadByte(),
                    mFuture01 = reader.ReadByte(),
                    mFuture02 = reader.ReadByte(),
                };
            }
        }

        public static class CreateForClient
        {
            public static ClientCapabilitiesMessage Create(
                byte version,
                BasicClientCapabilities caps,
                ZipOptions zipOptions)
            {

                // SkipNegotiation must be the only flag, so SkipNegotiation combined with
                // StartSsl, for example, is rejected.
                if (IsOptionSet((byte)caps, (byte)BasicClientCapabilities.SkipNegotiation) &&
                    BasicClientCapabilities.SkipNegotiation != caps)
                {
                    throw new System.ArgumentException(
                        "SkipNegotiation cannot be combined with any other capability");
                }

                // VERSION_MASK is 7, so versions 0 to 7 fit in the low bits. For example, version
                // 5 with StartSsl packs into 0x10 | 5 = 0x15.
                if (version > VERSION_MASK)
                    throw new System.ArgumentException(
                        "Version cannot be bigger than " + VERSION_MASK);

                return new ClientCapabilitiesMessage()
                {
                    mZeroes = 0,
                    mBasicClientCapabilities = (byte)((byte)caps | version),
                    mZipOptions = (byte)zipOptions,
                    mFuture00 = 0,
                    mFuture01 = 0,
                    mFuture02 = 0,
                };
            }
        }
    }

    public static class NegotiationCommand
    {
        /// <summary>
        /// Bit 7 marks that negotiation is done, and CLEAN_OK_DONE is its complement, 0x7F, used to
        /// strip the flag.
        /// </summary>
        const byte OK_DONE_NEGOTIATION_COMMAND = 1 << 7;
        const byte CLEAN_OK_DONE = unchecked((byte)~OK_DONE_NEGOTIATION_COMMAND);

        public enum Command : byte
        {
            NoCommand = 0,
            Error = 1,
            MaxVersionSupportedByServer = 2,
            SupportsCommand = 3,
            ClientPleaseStartSsl = 4,
            ServerActivateRetryWrite = 5,
            ClientPleaseStartLz4 = 6,
            Ok = 7,
            NegotiateProtocolVersion = 8,
        };

        public static bool IsDone(byte command)
        {
            return (command & OK_DONE_NEGOTIATION_COMMAND) == OK_DONE_NEGOTIATION_COMMAND;
        }

        /// <summary>
        /// For example, 0x87 strips to 7, which is Command.Ok, while IsDone(0x87) is true.
        /// </summary>
        public static Command GetCommand(byte command)
        {
            byte commandNoFlag = (byte)(command & (CLEAN_OK_DONE));
            return (Command)commandNoFlag;
        }

        /// <summary>
        /// Lists the codes a client may send. The raw byte is compared, so a byte still carrying
        /// the done flag is not accepted here.
        /// </summary>
        internal static bool IsValidClientCommand(byte command)
        {
            Command finalCommand = (Command)command;

            return finalCommand == Command.SupportsCommand ||
                finalCommand == Command.ServerActivateRetryWrite ||
                finalCommand == Command.NegotiateProtocolVersion ||
                finalCommand == Command.Error;
        }

        /// <summary>
        /// Lists the codes a server may send; SupportsCommand and Error are valid from either side.
        /// </summary>
        internal static bool IsValidServerCommand(byte command)
        {
            Command finalCommand = (Command)command;

            return finalCommand == Command.SupportsCommand ||
                finalCommand == Command.ClientPleaseStartSsl ||
                finalCommand == Command.ClientPleaseStartLz4 ||
                finalCommand == Command.MaxVersionSupportedByServer ||
                finalCommand == Command.Error;
        }

        /// <summary>
        /// Sets bit 7 on the command, the inverse of GetCommand, so SetFinishFlag(Ok) gives 0x87.
        /// </summary>
        public static byte SetFinishFlag(Command cmd)
        {
            return (byte)(OK_DONE_NEGOTIATION_COMMAND | (byte)cmd);
        }
    }
}
