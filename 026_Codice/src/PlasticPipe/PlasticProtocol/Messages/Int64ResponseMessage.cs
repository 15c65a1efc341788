/*
 * Carries one long result after the version byte 0, written with WriteInt64 and read back with
 * ReadInt64 in the same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class Int64ResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public long Response;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteInt64(Response);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Response = reader.ReadInt64();
        }
    }

}
