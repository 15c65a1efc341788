/*
 * Sends a reply after a version header: the repository and parent comment id that identify the
 * comment being answered, plus the reply's text and type.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateCodeReviewCommentReplyMessage : INetworkMessage
    {
        public RepId RepId;
        public long ParentCommentId;
        public string Comment;
        public CodeReviewCommentType Type;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(ParentCommentId);
            writer.WriteString(Comment);
            writer.WriteByte((byte)Type);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ParentCommentId = reader.ReadInt64();
            Comment = reader.ReadString();
            // Type is the last field. Its byte is cast directly to the enum, matching the
            // single-byte write in Serialize.
            Type = (CodeReviewCommentType)reader.ReadByte();
        }

        public byte Version = 0;
    }
}
