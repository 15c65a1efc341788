/*
 * Identifies one comment to delete by repository id and 64-bit comment id, after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class DeleteCommentMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public long CommentId;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);

            writer.WriteInt64(CommentId);
        }

        /// <summary>
        /// The repository id is read before the comment id because Serialize wrote them in that
        /// order. The stream has no field markers to correct a mismatch.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            CommentId = reader.ReadInt64();
        }

        public byte Version = 0;
    }
}
