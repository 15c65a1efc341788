/*
 * Requests the data of one object in a repository: the object id, the data type and the segment
 * number. The fields go out after a version byte in a fixed order, with the data type narrowed to
 * a 16-bit value, and Deserialize reads them back the same way, accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetObjectDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long ObjId;
        public EnumDataType DataType;
        public ulong Segment;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(ObjId);
            writer.WriteInt16((short)DataType);
            writer.WriteUInt64(Segment);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ObjId = reader.ReadInt64();
            DataType = (EnumDataType)reader.ReadInt16();
            Segment = reader.ReadUInt64();
        }
    }
}
