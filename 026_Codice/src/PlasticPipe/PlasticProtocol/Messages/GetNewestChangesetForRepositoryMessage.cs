/*
 * Sends only a repository id behind a version byte, and reads it back the same way.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetNewestChangesetForRepositoryMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The repository id is the whole payload, so the message is exactly the version byte
            // plus this id.
            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }
    }
}
