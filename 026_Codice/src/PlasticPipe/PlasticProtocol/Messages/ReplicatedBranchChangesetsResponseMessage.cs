/*
 * Network response carrying ReplicatedBranchChangesets. The version byte is written first, and
 * ReplicatedBranchChangesetsSerializer handles the body in both directions.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplicatedBranchChangesetsResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public ReplicatedBranchChangesets BranchChangesets;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ReplicatedBranchChangesetsSerializer.Serialize(writer, BranchChangesets);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The serializer returns a new object rather than filling the field in place, so any
            // earlier value is replaced.
            BranchChangesets = ReplicatedBranchChangesetsSerializer.Deserialize(reader);
        }
    }
}
