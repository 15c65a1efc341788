/*
 * Sends a repository id followed by three Int64 ids (branch, item and revision) after a version
 * byte. Deserialize reads them in the same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetAnnotateGraphForBranchDifferencesMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepId RepId;
        public long BranchId;
        public long ItemId;
        public long RevId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The three longs carry no tags, so changing their order here without changing
            // Deserialize would silently swap the ids.
            writer.WriteInt64(BranchId);
            writer.WriteInt64(ItemId);
            writer.WriteInt64(RevId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The read goes through DeserializeCheckVersionOne, which matches the field's default
            // Version of 1 rather than 0.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            BranchId = reader.ReadInt64();
            ItemId = reader.ReadInt64();
            RevId = reader.ReadInt64();
        }
    }
}
