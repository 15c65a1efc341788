/*
 * Sends one Query for one repository. The version byte is written first and is also passed to the
 * query serializer.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ExecuteSimpleQueryMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepId RepId;
        public Query Query;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            QuerySerialization.SerializeQuery(Query, writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version read, with 0 and 1 given as bounds, is stored and then handed to
            // DeserializeQuery, so it has to be read before the query.
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 1);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Query = QuerySerialization.DeserializeQuery(reader, Version);
        }
    }
}
