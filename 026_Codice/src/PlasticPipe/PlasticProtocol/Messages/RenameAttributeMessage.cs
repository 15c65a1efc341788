/*
 * Carries a rename request: a version byte, a repository id, an attribute id as an Int64 and the
 * new name as a string. Deserialize reads these back in the order Serialize writes them.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RenameAttributeMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long AttributeId;
        public string NewName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(AttributeId);
            // The name comes last, after the fixed-width id, and ReadString reads it back at the
            // same position.
            writer.WriteString(NewName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeId = reader.ReadInt64();
            NewName = reader.ReadString();
        }
    }
}
