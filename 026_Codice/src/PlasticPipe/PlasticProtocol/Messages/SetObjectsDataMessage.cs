/*
 * Batch form of setting object data: a repository id, a list of object ids, an array of data
 * payloads and a list of segments. The lists serialize themselves and the payload array uses the
 * shared item-handler serializer; Deserialize creates empty lists and fills them in the same
 * order, accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetObjectsDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public LongArray ObjIds;
        public BaseObjectDataInfo[] Data; 
        public ULongArray Segments; 

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            ObjIds.Serialize(writer);
            ItemHandlerMessagesSerialization.Data.SerializeBaseObjectDataInfoArray(Data, writer);
            Segments.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ObjIds = new LongArray(null);
            ObjIds.Deserialize(reader);
            Data = ItemHandlerMessagesSerialization.Data.DeserializeBaseObjectDataInfoArray(reader, null);
            Segments = new ULongArray(null);
            Segments.Deserialize(reader);
        }
    }
}
