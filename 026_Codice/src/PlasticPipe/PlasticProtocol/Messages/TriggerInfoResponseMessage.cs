using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A single trigger, or null.
    /// </summary>
    public class TriggerInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public TriggerInfo Trigger;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            TriggerHandlerMessagesSerialization.SerializeTriggerInfo(Trigger, writer, false);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            Trigger = TriggerHandlerMessagesSerialization.DeserializeTriggerInfo(reader, false);
        }
    }
}
