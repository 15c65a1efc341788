/*
 * Returns one review record after a version header. It is laid out by the shared single-review
 * serialization helpers.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReviewInfoResponseMessage : INetworkMessage
    {
        public Codice.CM.Common.ReviewInfo ReviewInfo;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleReviewInfo(
                ReviewInfo, writer);
        }

        /// <summary>
        /// The edit review message uses the same helper pair, so a layout change there affects both
        /// the request and this reply.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ReviewInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleReviewInfo(reader);
        }

        public byte Version = 0;
    }
}
