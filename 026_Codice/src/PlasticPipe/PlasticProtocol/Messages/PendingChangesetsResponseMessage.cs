/*
 * Network response carrying a PendingChangesets value. After the version byte, the whole body is
 * delegated to PendingChangesetsSerializer, which is reached through the static using of
 * ReplicationHandlerMessagesSerialization.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using static PlasticPipe.PlasticProtocol.Messages.Serialization.ReplicationHandlerMessagesSerialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class PendingChangesetsResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public PendingChangesets PendingChangesets;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The body layout belongs entirely to PendingChangesetsSerializer, so any change there
            // also changes this message's bytes.
            PendingChangesetsSerializer.Serialize(PendingChangesets, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            PendingChangesets = PendingChangesetsSerializer.Deserialize(reader);
        }
    }
}
