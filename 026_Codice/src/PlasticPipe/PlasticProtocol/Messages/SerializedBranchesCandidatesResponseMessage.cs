/*
 * Network response wrapping a SerializedBranchesCandidates that writes and reads itself after the
 * version byte.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SerializedBranchesCandidatesResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public SerializedBranchesCandidates BranchesCandidates;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // A null field is replaced before writing with a fresh instance built from a null
            // argument. This lets Serialize run with nothing set, and it leaves the field non-null
            // afterwards.
            if (BranchesCandidates == null)
                BranchesCandidates = new SerializedBranchesCandidates(null);

            BranchesCandidates.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // Deserialize always starts from a new instance and lets it fill itself from the
            // reader.
            BranchesCandidates =
                new SerializedBranchesCandidates(null);

            BranchesCandidates.Deserialize(reader);
        }
    }
}
