/*
 * Reports how much data was transferred for a repository and in which direction. It writes at
 * version two but reads versions one and two, and only the encoding of the transfer type changes
 * between them.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class NotifyCloudTransferredSizeMessage : INetworkMessage
    {
        public byte Version = 2;

        public RepId RepId;
        public ulong DataSizeInBytes;
        public ulong TransferredSize;
        public TransferType Type;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteUInt64(DataSizeInBytes);
            writer.WriteUInt64(TransferredSize);
            // The current Version chooses the encoding, so a message with Version set to 1 writes
            // the older boolean form.
            SerializeTransferType(Type, Version, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializedCheckVersion(reader, 1, 2);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            DataSizeInBytes = reader.ReadUInt64();
            TransferredSize = reader.ReadUInt64();
            Type = DeserializeTransferType(reader, Version);
        }

        static void SerializeTransferType(
            TransferType type, byte version, PlasticBinaryWriter writer)
        {
            if (version == 1)
            {
                // Version 1 carries only a boolean, true for Uploaded; any other type is sent as
                // false and reads back as Downloaded.
                writer.WriteBool(type == TransferType.Uploaded);
                return;
            }

            writer.WriteByte((byte)type);
        }

        static TransferType DeserializeTransferType(
            PlasticBinaryReader reader, byte version)
        {
            if (version == 1)
                return reader.ReadBoolean() ? TransferType.Uploaded : TransferType.Downloaded;

            // Version 2 sends the enum's numeric value in a single byte.
            return (TransferType)reader.ReadByte();
        }
    }
}
