/*
 * Encodes a version byte, a repository id and one GUID, and reads them back in the same order. Any
 * version byte other than 0 makes Deserialize throw MethodVersionNotSupportedException before the
 * remaining fields are read.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetChangesetsOnBranchMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            SerializedObjectManager.SerializeGUID(Guid, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Guid = SerializedObjectManager.DeserializeGUID(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public Guid Guid;
    }
}
