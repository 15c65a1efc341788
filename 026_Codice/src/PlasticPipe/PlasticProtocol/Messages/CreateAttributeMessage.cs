/*
 * Carries one attribute creation request over the wire. Serialize writes the version byte, then
 * the repository id, then the attribute info, and Deserialize reads them back in exactly that
 * order. A change on either side alone shifts every later field.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateAttributeMessage : INetworkMessage
    {
        /// <summary>
        /// This is the first byte written. Deserialize replaces it with the value that
        /// MethodVersion reads.
        /// </summary>
        public byte Version = 0;

        public RepId RepId;
        public AttributeInfo AttributeInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            ObjectSerialization.SerializeSingleAttributeInfo(AttributeInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeInfo = ObjectSerialization.DeserializeSingleAttributeInfo(reader);
        }
    }
}
