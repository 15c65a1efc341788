/*
 * Carries one Int32 value: the version byte 0, then the value from WriteInt32, read back with
 * ReadInt32 in the same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class Int32Message : INetworkMessage
    {
        public byte Version = 0;

        public Int32 Int32;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteInt32(Int32);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Int32 = reader.ReadInt32();
        }
    }

}
