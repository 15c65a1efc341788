/*
 * Sends a repository id and the edited review record after a version header. The review's byte
 * layout is left to ObjectSerialization.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class EditReviewMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public Codice.CM.Common.ReviewInfo EditedReview;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleReviewInfo(
                EditedReview, writer);
        }

        /// <summary>
        /// Shares the single-review helper pair with the review response message, so a change to
        /// that helper alters both. The read order must stay repository id, then review.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            EditedReview = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleReviewInfo(reader);
        }

        public byte Version = 0;
    }
}
