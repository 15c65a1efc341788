/*
 * Sends only a repository id after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetAllSecuredPathsMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager.SerializeRepId(
                RepId, writer);
        }

        /// <summary>
        /// Reads the header and repository id in the order Serialize wrote them. No other fields
        /// follow, so nothing else is read from the stream.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.
                DeserializeRepId(reader);
        }

        public byte Version = 0;
    }
}
