/*
 * Sends a repository id and a changeset GUID behind a version byte, and reads them back in the
 * same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetChangesetInfoByGuidMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public System.Guid GUID;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The GUID is written with the SerializedObjectManager helper that matches the
            // DeserializeGUID call on read.
            SerializedObjectManager.SerializeGUID(GUID, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            GUID = SerializedObjectManager.DeserializeGUID(reader);
        }
    }
}
