/*
 * Sends a repository id followed by three Int64 ids (changeset, item and revision) after a version
 * byte, and reads them back in that order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetAnnotateGraphForChangesetDifferencesMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepId RepId;
        public long CsetId;
        public long ItemId;
        public long RevId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The three longs carry no tags, so their order here and in Deserialize must stay the
            // same or the ids would be swapped.
            writer.WriteInt64(CsetId);
            writer.WriteInt64(ItemId);
            writer.WriteInt64(RevId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The read goes through DeserializeCheckVersionOne, which matches the field's default
            // Version of 1.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            CsetId = reader.ReadInt64();
            ItemId = reader.ReadInt64();
            RevId = reader.ReadInt64();
        }
    }
}
