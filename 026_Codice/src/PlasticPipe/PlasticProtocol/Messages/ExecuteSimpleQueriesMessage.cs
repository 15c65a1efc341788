/*
 * Sends a set of repository ids and a list of Query objects behind a version byte. Each query goes
 * through QuerySerialization together with the message version. Deserialize reads the version
 * first, because every query read after it is given that value.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ExecuteSimpleQueriesMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepIdArray RepIds;
        public Query[] Queries;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            RepIds.Serialize(writer);

            // Queries are written as a count followed by each item, so Queries must be set before
            // this is called.
            writer.WriteInt32(Queries.Length);
            for (int i = 0; i < Queries.Length; i++)
                QuerySerialization.SerializeQuery(Queries[i], writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 1);

            // The RepIdArray is built with null and then filled by its own Deserialize from the
            // stream.
            RepIds = new RepIdArray(null);
            RepIds.Deserialize(reader);

            int nQueries = reader.ReadInt32();
            // A negative count is rejected. Zero gives an empty array.
            if (nQueries < 0)
                throw new InvalidDataException("Invalid number of queries: " + nQueries);

            List<Query> queries = new List<Query>();

            for (int i = 0; i < nQueries; i++)
                queries.Add(QuerySerialization.DeserializeQuery(reader, Version));

            Queries = queries.ToArray();
        }
    }
}
