/*
 * Carries a repository id and a numeric attribute id. Serialize writes the version, the repository
 * and then the id as an Int64, and Deserialize reads them back in that same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class DeleteAttributeMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long AttributeId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            // The id is written as a fixed 64-bit value, so the reader must call ReadInt64 at this
            // same point.
            writer.WriteInt64(AttributeId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeId = reader.ReadInt64();
        }
    }
}
