/*
 * Encodes a repository id and a 64-bit object id after a version byte that must be 0 when read.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetObjectGuidMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // ObjId is written as a raw Int64 directly after the RepId, so reader and writer must
            // agree on this position.
            writer.WriteInt64(ObjId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            ObjId = reader.ReadInt64();
        }

        public byte Version = 0;
        public RepId RepId;
        public long ObjId;
    }
}
