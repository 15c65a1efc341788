/*
 * Sends a repository id and a changeset number, version byte first, and reads them back in that
 * order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetChangesetInfoByCsetNumberMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long CsetNumber;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The changeset number goes as a plain Int64 with no range check.
            writer.WriteInt64(CsetNumber);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            CsetNumber = reader.ReadInt64();
        }
    }
}
