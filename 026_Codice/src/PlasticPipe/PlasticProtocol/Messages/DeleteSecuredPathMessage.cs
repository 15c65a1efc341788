/*
 * Names one secured path to delete by repository id and 64-bit secured path id, after a version
 * header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class DeleteSecuredPathMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public long SecuredPathId;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager
                .SerializeRepId(RepId, writer);

            writer.WriteInt64(SecuredPathId);
        }

        /// <summary>
        /// Mirrors Serialize field for field, with the secured path id as the last value read. Any
        /// field added later must be appended after it on both sides.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            SecuredPathId = reader.ReadInt64();
        }

        public byte Version = 0;
    }
}
