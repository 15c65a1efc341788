/*
 * Sends a repository id and an item id behind a version byte, and reads them back in the same
 * order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetItemInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long ItemId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The item id is a plain Int64 and is not checked here.
            writer.WriteInt64(ItemId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            ItemId = reader.ReadInt64();
        }
    }
}
