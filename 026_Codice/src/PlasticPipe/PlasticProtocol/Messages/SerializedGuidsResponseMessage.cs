/*
 * Network response wrapping a SerializedGuids. After the version byte the object writes itself,
 * and Deserialize creates a new instance with a null argument that reads its own body.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SerializedGuidsResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public SerializedGuids Guids;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Guids.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Guids = new SerializedGuids(null);
            Guids.Deserialize(reader);
        }
    }
}
