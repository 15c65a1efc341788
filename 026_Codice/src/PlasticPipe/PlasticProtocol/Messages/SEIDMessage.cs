/*
 * Carries one SEID after the version byte 0; its encoding belongs to
 * SerializedSecurityObjectManager, so the Serialize and Deserialize calls must stay a matching
 * pair.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SEIDMessage : INetworkMessage
    {
        public byte Version = 0;

        public SEID SEID;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedSecurityObjectManager.SerializeSEID(SEID, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            SEID = SerializedSecurityObjectManager.DeserializeSEID(reader);
        }
    }
}
