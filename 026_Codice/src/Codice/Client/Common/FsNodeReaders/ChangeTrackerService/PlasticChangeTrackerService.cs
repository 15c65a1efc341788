/*
 * Client for a journal service listening on the loopback address at the port set in client config.
 * Each public call opens a fresh TCP connection and writes a request: the protocol version byte,
 * an operation byte, the drive name and any arguments. It then reads a one-byte return code
 * through CheckReturnCode before decoding the reply, and closes the connection in finally whether
 * decoding succeeds or throws. Any code other than OK becomes an exception, so callers only get a
 * result when the service answered OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

using Codice.Client.ChangeTrackerService;
using Codice.Client.ChangeTrackerService.Serialization;
using Codice.Client.ChangeTrackerService.Win32Api;
using PlasticPipe;

using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public static class PlasticChangeTrackerService
    {
        /// <summary>
        /// The reply after the OK code is a single boolean saying whether the journal is active for
        /// the drive.
        /// </summary>
        public static bool IsUsnJournalActive(string driveName)
        {
            TcpClient client = ConnectToJournalService();

            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
                BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

                // Every request begins with this version byte. CheckReturnCode handles the
                // version-mismatch reply.
                writer.Write(CURRENT_VERSION);
                writer.Write((byte)Operation.IsUsnJournalActive);
                writer.Write(driveName);

                CheckReturnCode(reader, "IsUsnJournalActive");

                return reader.ReadBoolean();
            }
            finally
            {
                client.Close();
            }

        }

        /// <summary>
        /// Returns the current journal state, encoded in the layout that UsnJournalDataReader
        /// expects.
        /// </summary>
        public static USN_JOURNAL_DATA GetUsnJournalState(string driveName)
        {
            TcpClient client = ConnectToJournalService();

            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
                BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

                writer.Write(CURRENT_VERSION);
                writer.Write((byte)Operation.GetUsnJournalState);
                writer.Write(driveName);

                CheckReturnCode(reader, "GetUsnJournalState");

                return UsnJournalDataReader.Read(reader);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// The request carries the drive, the state to continue from, the directory references to
        /// watch and one reference to ignore, written in that order. The reply is a newer journal
        /// state followed by the entries, and the caller keeps that state for its next call.
        /// </summary>
        public static JournalEntryResult GetUsnJournalEntries(
            string driveName,
            USN_JOURNAL_DATA previousUsnState,
            ICollection<UInt64> interestingDirFileReferences,
            ulong ignoredFileReference)
        {
            TcpClient client = ConnectToJournalService();

            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
                BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);


                writer.Write(CURRENT_VERSION);
                writer.Write((byte)Operation.GetUsnJournalEntries);
                writer.Write(driveName);
                UsnJournalDataWriter.Write(previousUsnState, writer);
                ULongHasSetWriter.Write(interestingDirFileReferences, writer);
                writer.Write(ignoredFileReference);

                CheckReturnCode(reader, "GetUsnJournalEntries");

                return UsnJournalEntryResultReader.Read(reader);
            }
            finally
            {
                client.Close();
            }
        }

        static void CheckReturnCode(BinaryReader reader, string method)
        {
            // OK returns with the stream positioned at the payload. A version mismatch is followed
            // by one more byte, the service's version, which is read only for the log. The
            // exception code is followed by a serialized exception that ExceptionReader rebuilds
            // and that is then thrown. Unsupported operations and any unknown code are both
            // reported as an out-of-date service.
            int returnCode = reader.ReadByte();
            switch (returnCode)
            {
                case (int)ReturnCode.OK:
                    return;
                case (int)ReturnCode.ERROR_SERVICE_VERSION_NOT_MATCH:
                    mLog.InfoFormat("Client version is {0} doesn't match with USN Journal service version {1}.", CURRENT_VERSION, reader.ReadByte());
                    throw BuildOutOfDateServiceVersion();
                case (int)ReturnCode.ERROR_OPERATION_NOT_SUPPORTED:
                    mLog.InfoFormat("The method {0} is not suppoted by the USN Journal service", method);
                    throw BuildOutOfDateServiceVersion();
                case (int)ReturnCode.ERROR_EXCEPTION:
                    throw ExceptionReader.Read(reader);
                default:
                    mLog.InfoFormat("The return code {0} is unknown.", returnCode);
                    throw BuildOutOfDateServiceVersion();
            }
        }

        /// <summary>
        /// Shared by every failure path except the serialized-exception case, so all of them reach
        /// the caller with the same reinstall message.
        /// </summary>
        static Exception BuildOutOfDateServiceVersion()
        {
            return new Exception("The USN Journal service version is not up to date." +
                                 "Please reinstall the client with the USN Journal service component.");
        }

        static TcpClient ConnectToJournalService()
        {
            // Fast path is enabled on the socket before Connect. A failure to connect propagates
            // to the caller unchanged.
            int port = ClientConfig.Get().GetClientConfigData().UsnJournalPort;
            TcpClient client = new TcpClient();
            EnableTcpFastPath.Enable(client.Client);
            client.Connect(System.Net.IPAddress.Loopback, port);
            return client;
        }

        static readonly ILog mLog = LogManager.GetLogger("ChangeTrackerService");

        /// <summary>
        /// Protocol version written at the start of every request and logged when the service
        /// reports a mismatch.
        /// </summary>
        const byte CURRENT_VERSION = 1;
    }
}
