/*
 * Encodes a request holding a repository id, a set of branch GUIDs and one excluded replication
 * source GUID. These are written and read in that fixed order after a version byte, which must be
 * 0 when read.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetBranchesCandidatesMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            Branches.Serialize(writer);

            SerializedObjectManager.SerializeGUID(ExcludedReplicationSource, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // A new GUID wrapper is created and filled from the stream, so values from any earlier
            // deserialization are discarded.
            Branches = new SerializedGuids(null);
            Branches.Deserialize(reader);

            ExcludedReplicationSource = SerializedObjectManager.DeserializeGUID(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public SerializedGuids Branches;
        public Guid ExcludedReplicationSource;
    }
}
