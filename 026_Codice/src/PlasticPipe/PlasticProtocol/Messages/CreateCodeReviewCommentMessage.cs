/*
 * Sends the data for a new review comment after a version header: repository id, review id, text,
 * type, revision, location and changeset. Deserialize reads them back one by one in the same
 * order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateCodeReviewCommentMessage : INetworkMessage
    {
        public RepId RepId;
        public long ReviewId;
        public string Comment;
        public CodeReviewCommentType Type;
        public long RevisionId;
        public string LocationSpec;
        public long ChangesetId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(ReviewId);
            writer.WriteString(Comment);
            // The comment type is sent as a single byte, so its values must fit in 0 to 255. For
            // example, an enum value of 2 is written as the byte 2 and cast back to the enum on
            // read.
            writer.WriteByte((byte)Type);
            writer.WriteInt64(RevisionId);
            writer.WriteString(LocationSpec);
            writer.WriteInt64(ChangesetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ReviewId = reader.ReadInt64();
            Comment = reader.ReadString();
            Type = (CodeReviewCommentType)reader.ReadByte();
            RevisionId = reader.ReadInt64();
            LocationSpec = reader.ReadString();
            ChangesetId = reader.ReadInt64();
        }

        public byte Version = 0;
    }
}
