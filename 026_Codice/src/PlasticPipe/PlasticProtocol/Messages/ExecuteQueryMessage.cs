/*
 * Sends a query string for one repository: a version byte, the repository id, then the string,
 * read back in that order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ExecuteQueryMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string Query;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The query text is written exactly as given; nothing here parses or checks it.
            writer.WriteString(Query);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Query = reader.ReadString();
        }
    }
}
