/*
 * Carries one boolean result: the version byte 0, then the value from WriteBool, read back with
 * ReadBoolean in the same order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class BoolResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public bool Response;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteBool(Response);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Response = reader.ReadBoolean();
        }
    }

}
