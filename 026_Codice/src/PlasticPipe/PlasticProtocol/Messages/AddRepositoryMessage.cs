/*
 * Network message carrying a repository database string and a repository name. Serialize writes a
 * version byte and then both strings, and Deserialize reads them back in that same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class AddRepositoryMessage : INetworkMessage
    {
        public byte Version = 0;

        public string RepositoryDb;
        public string RepName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // RepositoryDb is written before RepName, so Deserialize must read in the same order
            // or the two strings swap.
            writer.WriteString(RepositoryDb);
            writer.WriteString(RepName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepositoryDb = reader.ReadString();
            RepName = reader.ReadString();
        }
    }
}
