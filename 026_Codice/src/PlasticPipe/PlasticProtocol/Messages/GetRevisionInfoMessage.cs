/*
 * Requests information about one revision: after a version byte it writes the repository id and
 * the 64-bit revision id, and Deserialize reads them back in the same order, accepting only
 * version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetRevisionInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long RevisionId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(RevisionId);
        }
 
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            RevisionId = reader.ReadInt64();
        }
    }
}
