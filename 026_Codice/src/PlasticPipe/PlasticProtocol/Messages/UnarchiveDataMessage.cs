/*
 * Sends a repository id and a list of revision ids behind a version byte, and reads them back in
 * that order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UnarchiveDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public LongArray RevIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // RevIds must be set, because its own Serialize writes the list.
            RevIds.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The LongArray is built with null and then filled by its own Deserialize.
            RevIds = new LongArray(null);
            RevIds.Deserialize(reader);
        }
    }
}
