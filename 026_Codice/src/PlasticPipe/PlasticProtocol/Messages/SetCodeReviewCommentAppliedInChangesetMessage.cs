/*
 * Sends a repository id, a review comment id and a changeset id after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetCodeReviewCommentAppliedInChangesetMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public long CodeReviewCommentId;
        public long ChangesetId;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.
                SerializeRepId(RepId, writer);

            // Both ids are Int64 values with no marker between them. The comment id must stay
            // before the changeset id on both sides, or the two values are swapped.
            writer.WriteInt64(CodeReviewCommentId);
            writer.WriteInt64(ChangesetId);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            CodeReviewCommentId = reader.ReadInt64();
            ChangesetId = reader.ReadInt64();
        }

        public byte Version = 0;
    }
}
