/*
 * Encodes a repository id followed by a set of GUIDs, preceded by a version byte that Deserialize
 * accepts only when it is 0.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetExistingCsetsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            Guids.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // Deserialize always builds a new GUID wrapper and lets it read its own encoded
            // content, replacing the previous Guids value.
            Guids = new SerializedGuids(null);
            Guids.Deserialize(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public SerializedGuids Guids;
    }
}
