/*
 * Network message pairing a RepId with a ReviewInfo. After the version byte,
 * SerializedObjectManager encodes the RepId and ObjectSerialization encodes the review, and
 * Deserialize calls the matching readers in the same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateReviewMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public ReviewInfo ReviewInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            // The review is written with the single-item helper, so the reader must use
            // DeserializeSingleReviewInfo rather than a list form.
            ObjectSerialization.SerializeSingleReviewInfo(ReviewInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ReviewInfo = ObjectSerialization.DeserializeSingleReviewInfo(reader);
        }
    }
}
