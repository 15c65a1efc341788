/*
 * Carries no payload beyond a version byte. New messages write 1, and Deserialize accepts 0 or 1
 * and throws MethodVersionNotSupportedException for anything else.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class KeepTransactionAliveMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);
        }

        public byte Version = 1;
    }
}
