/*
 * Sends data for one object: repository id, object id, the data payload and a segment number,
 * after a version byte. The payload goes through the shared item-handler data serializer, and
 * Deserialize reads every field back in the same order, accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetObjectDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long ObjId;
        public BaseObjectDataInfo Data;
        public ulong Segment;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(ObjId);
            ItemHandlerMessagesSerialization.Data.SerializeSingleBaseObjectDataInfo(Data, writer);
            writer.WriteUInt64(Segment);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ObjId = reader.ReadInt64();
            Data = ItemHandlerMessagesSerialization.Data.DeserializeSingleBaseObjectDataInfo(reader, null);
            // Segment follows the payload, so the payload reader must consume exactly the bytes
            // the payload writer produced.
            Segment = reader.ReadUInt64();
        }
    }
}
