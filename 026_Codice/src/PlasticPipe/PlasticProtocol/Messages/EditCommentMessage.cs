/*
 * Sends a repository id and the full edited comment record after a version header. The comment's
 * layout is handled by the shared ObjectSerialization helpers.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class EditCommentMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public Codice.CM.Common.ReviewCommentInfo EditedComment;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleReviewCommentInfo(
                EditedComment, writer);
        }

        /// <summary>
        /// Uses the same single-comment helper pair as the create and response comment messages, so
        /// all three carry the comment in one layout. Changing that helper changes every one of
        /// them.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            EditedComment = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleReviewCommentInfo(reader);
        }

        public byte Version = 0;
    }
}
