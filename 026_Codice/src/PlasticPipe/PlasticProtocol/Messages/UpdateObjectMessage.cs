/*
 * Sends a repository id and the fields of a repository object behind a version byte, and reads
 * them back in the same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UpdateObjectMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public RepObjectInfo RepObjectInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // Only the object's fields are written, with no type or null marker in front of them.
            ObjectSerialization.SerializeRepObjectInfoFields(RepObjectInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // Because no marker is sent, the reader creates a new RepObjectInfo itself and the
            // helper fills its fields in place, mirroring SerializeRepObjectInfoFields.
            RepObjectInfo = new RepObjectInfo();
            ObjectSerialization.DeserializeRepObjectInfoFields(RepObjectInfo, reader);
        }
    }
}
