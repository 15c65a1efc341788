/*
 * Requests the children of one directory revision: after a version byte it writes the repository
 * id and the 64-bit directory revision id, and Deserialize reads them back in the same order,
 * accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetRevisionChildrenMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long DirectoryRevisionId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(DirectoryRevisionId);
        }
 
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            DirectoryRevisionId = reader.ReadInt64();
        }
    }
}
