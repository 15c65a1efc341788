/*
 * Sends a repository id and an item id behind a version byte whose default is 1.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetRevisionHistoryMessage : INetworkMessage
    {
        public byte Version = 1;
        public RepId RepId;
        public long ItemId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(ItemId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The read goes through DeserializeCheckVersionZeroOrOne. The version is stored, but
            // nothing below depends on it, so both versions are read with the same layout.
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            ItemId = reader.ReadInt64();
        }
    }
}
