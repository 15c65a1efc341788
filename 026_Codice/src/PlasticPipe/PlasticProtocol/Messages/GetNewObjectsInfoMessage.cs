/*
 * Encodes a repository id and a SerializedSyncNewObjectsInfoRequest after a version byte, with the
 * request writing and reading its own body. Deserialize reads the three parts in the order
 * Serialize writes them.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetNewObjectsInfoMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            ObjectsInfoRequest.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // A fresh request wrapper replaces the previous one before it reads from the stream.
            ObjectsInfoRequest = new SerializedSyncNewObjectsInfoRequest(null);
            ObjectsInfoRequest.Deserialize(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public SerializedSyncNewObjectsInfoRequest ObjectsInfoRequest;
    }
}
