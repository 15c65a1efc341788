/*
 * Network response wrapping a SerializedReplicationSyncStatus that handles its own body; this
 * class only adds the version byte in front.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SerializedReplicationSyncStatusResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public SerializedReplicationSyncStatus ReplicationSyncStatus;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // ReplicationSyncStatus must be non-null here because Serialize is called on it.
            ReplicationSyncStatus.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // A new instance is created with a null argument and then filled from the reader,
            // replacing any earlier value.
            ReplicationSyncStatus =
                new SerializedReplicationSyncStatus(null);
            ReplicationSyncStatus.Deserialize(reader);
        }
    }
}
