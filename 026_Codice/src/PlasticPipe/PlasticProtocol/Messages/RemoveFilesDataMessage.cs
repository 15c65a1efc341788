/*
 * Carries a repository id and a list of object ids for a data removal request; after a version
 * byte both are written, the list serializing itself, and Deserialize reads them back at version
 * zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RemoveFilesDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public LongArray ObjIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            ObjIds.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ObjIds = new LongArray(null);
            ObjIds.Deserialize(reader);
        }
    }
}
