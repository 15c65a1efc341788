/*
 * Carries no data: Serialize writes only the version byte 0 and Deserialize reads it back through
 * DeserializeCheckVersionZero, so the whole body is that one byte.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class VoidMessage : INetworkMessage
    {
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
        }
    }
}
