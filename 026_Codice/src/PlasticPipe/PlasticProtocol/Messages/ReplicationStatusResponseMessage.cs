/*
 * Network response carrying a ReplicationStatus. After the version byte,
 * ReplicationStatusSerializer writes and reads the body; it is reached through the static using of
 * ReplicationHandlerMessagesSerialization.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using static PlasticPipe.PlasticProtocol.Messages.Serialization.ReplicationHandlerMessagesSerialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplicationStatusResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public ReplicationStatus ReplicationStatus;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ReplicationStatusSerializer.SerializeReplicationStatus(
                ReplicationStatus, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The serializer rebuilds the status and the result replaces the field, so any
            // previous value is dropped.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ReplicationStatus = ReplicationStatusSerializer.DeserializeReplicationStatus(reader);
        }
    }
}
