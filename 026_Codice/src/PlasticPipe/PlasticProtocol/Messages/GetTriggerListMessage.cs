/*
 * Sends the version byte, then the trigger type and event as two 32-bit integers, in that order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request for the triggers of a type and event.
    /// </summary>
    public class GetTriggerListMessage : INetworkMessage
    {
        public byte Version = 0;
        public EnumTriggerType TriggerType;
        public EnumTriggerEventType TriggerSubtype;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // The enums travel as their integer values, so renumbering either enum changes what
            // the other side reads.
            writer.WriteInt32((int)TriggerType);
            writer.WriteInt32((int)TriggerSubtype);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            // The casts do no range check, so an unknown number becomes an undefined enum value
            // rather than an error.
            TriggerType = (EnumTriggerType)reader.ReadInt32();
            TriggerSubtype = (EnumTriggerEventType)reader.ReadInt32();
        }
    }
}
