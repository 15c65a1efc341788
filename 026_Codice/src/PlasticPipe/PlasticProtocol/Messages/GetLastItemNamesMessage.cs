/*
 * Sends a repository id and a list of item ids behind a version byte, and reads them back in that
 * order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetLastItemNamesMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public LongArray ItemIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            ItemIds.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The LongArray is built with null and then filled by its own Deserialize, which
            // defines the list's wire layout.
            ItemIds = new LongArray(null);
            ItemIds.Deserialize(reader);
        }
    }
}
