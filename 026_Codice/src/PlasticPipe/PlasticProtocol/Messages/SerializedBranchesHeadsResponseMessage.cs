/*
 * Network response wrapping a SerializedBranchesHeads that serializes itself; the message only
 * puts the version byte in front.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SerializedBranchesHeadsResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public SerializedBranchesHeads BranchesHeads;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // BranchesHeads must be non-null before Serialize, because its own Serialize method is
            // called on it.
            BranchesHeads.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The receiver builds a new instance with a null argument and has it read its own
            // body.
            BranchesHeads = new SerializedBranchesHeads(null);
            BranchesHeads.Deserialize(reader);
        }
    }
}
