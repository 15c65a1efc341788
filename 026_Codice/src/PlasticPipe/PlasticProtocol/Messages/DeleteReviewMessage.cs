/*
 * Identifies one review by repository id and 64-bit review id, written after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class DeleteReviewMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public long ReviewId;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);
            writer.WriteInt64(ReviewId);
        }

        /// <summary>
        /// The read order (version, repository id, review id) mirrors Serialize exactly. Any
        /// mismatch would read the Int64 review id from the wrong bytes.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            ReviewId = reader.ReadInt64();
        }

        public byte Version = 0;
    }
}
