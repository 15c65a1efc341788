/*
 * Carries a trial check-in for one branch whose changes travel as a serialized changed-node tree,
 * plus a try-check-in source. Serialize writes a version byte, the repository id, the branch id, a
 * tree-present flag, the tree and the source, and Deserialize reads them back in that order,
 * accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class TryCheckInMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;
        public SerializedTreeChangedNode ChangedTree;
        public TryCheckinSource TryCiSource;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);

            // ChangedTree must be non-null because its Data is read here; the flag tells the
            // reader whether to parse a tree at all.
            writer.WriteBool(ChangedTree.Data != null);
            ChangedTree.Serialize(writer);

            ItemHandlerMessagesSerialization.Checkin.SerializeTryCheckinSource(
                TryCiSource, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();

            // A node with an invalid repository id is created first, so ChangedTree is never null
            // after reading, even when no tree data follows.
            ChangedTree = new SerializedTreeChangedNode(RepId.Invalid, null, false);
            if (reader.ReadBoolean())
                ChangedTree.Deserialize(reader);

            TryCiSource = ItemHandlerMessagesSerialization.Checkin.DeserializeTryCheckinSource(reader);
        }
    }
}
