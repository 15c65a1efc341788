/*
 * Sends a repository id plus one review comment record after a version header. The comment's byte
 * layout comes from the shared ObjectSerialization helpers rather than being written field by
 * field here.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateCommentMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public Codice.CM.Common.ReviewCommentInfo CommentInfo;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleReviewCommentInfo(
                CommentInfo, writer);
        }

        /// <summary>
        /// Reads the version, then the repository id, then the comment, mirroring Serialize. The
        /// comment helper consumes as many bytes as its own layout needs.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            CommentInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleReviewCommentInfo(reader);
        }

        public byte Version = 0;
    }
}
