/*
 * Network message carrying one repository name. The name is written after a version byte and read
 * back in the same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CheckConnectionToRepositoryMessage : INetworkMessage
    {
        public byte Version = 0;

        public string RepName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(RepName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version read from the stream replaces the default of 0 before the name is read.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepName = reader.ReadString();
        }
    }
}
