/*
 * Returns one review comment record after a version header. Its layout comes from the shared
 * single-comment serialization helpers.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReviewCommentInfoResponseMessage : INetworkMessage
    {
        public Codice.CM.Common.ReviewCommentInfo CommentInfo;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleReviewCommentInfo(
                CommentInfo, writer);
        }

        /// <summary>
        /// Uses the same helper as the create and edit comment messages, so all three read the
        /// comment with one layout.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            CommentInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleReviewCommentInfo(reader);
        }

        public byte Version = 0;
    }
}
