/*
 * Network message carrying one repository name. Unlike most of its neighbours, its default Version
 * is 1 and it reads the version with the version-one helper.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CheckRepositoryExistsMessage : INetworkMessage
    {
        /// <summary>
        /// Serialize writes this value, and Deserialize reads it with the version-one helper, so
        /// both sides must agree on it.
        /// </summary>
        public byte Version = 1;

        public string RepName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(RepName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepName = reader.ReadString();
        }
    }
}
