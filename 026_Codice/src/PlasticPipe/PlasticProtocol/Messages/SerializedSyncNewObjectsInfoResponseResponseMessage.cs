/*
 * Network response wrapping a SerializedSyncNewObjectsInfoResponse. The version byte is written
 * first and the wrapped object then writes itself; Deserialize reverses this by building a new
 * instance and letting it read.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SerializedSyncNewObjectsInfoResponseResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public SerializedSyncNewObjectsInfoResponse ObjectsInfoResponse;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // ObjectsInfoResponse must be set before sending, because its own Serialize is called.
            ObjectsInfoResponse.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjectsInfoResponse = new SerializedSyncNewObjectsInfoResponse(null);
            ObjectsInfoResponse.Deserialize(reader);
        }
    }
}
