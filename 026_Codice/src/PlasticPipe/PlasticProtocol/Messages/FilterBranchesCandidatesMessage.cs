/*
 * Carries a repository id and a set of branch candidates as a version byte, then the RepId, then
 * the candidates' own encoding. Deserialize reads the fields back in that same order and rejects
 * any version byte other than 0.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class FilterBranchesCandidatesMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            BranchesCandidates.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // Deserialize replaces any existing candidates with a fresh wrapper, which then reads
            // its own content from the stream.
            BranchesCandidates = new SerializedBranchesCandidates(null);
            BranchesCandidates.Deserialize(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public SerializedBranchesCandidates BranchesCandidates;
    }
}
