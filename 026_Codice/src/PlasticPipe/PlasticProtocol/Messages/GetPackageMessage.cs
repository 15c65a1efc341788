/*
 * Encodes a GUID, a 64-bit Offset and a 32-bit Size after a version byte; the message carries no
 * repository id.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetPackageMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(Guid, writer);

            writer.WriteInt64(Offset);

            writer.WriteInt32(Size);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Guid = SerializedObjectManager.DeserializeGUID(reader);

            // Offset is read as Int64 and Size as Int32, matching the widths Serialize uses, so
            // Size is bounded by Int32.MaxValue.
            Offset = reader.ReadInt64();

            Size = reader.ReadInt32();
        }

        public byte Version = 0;
        public Guid Guid;
        public long Offset;
        public int Size;
    }
}
