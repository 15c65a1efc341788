/*
 * Reply message that carries an array of triggers: Serialize writes the version byte and then the
 * array, and Deserialize reads them back in that same order, so the two methods must always change
 * together.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A list of triggers.
    /// </summary>
    public class TriggerInfoArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public TriggerInfo[] TriggerArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // The same false flag is passed here as in Deserialize, so both ends agree on how the
            // array is laid out.
            TriggerHandlerMessagesSerialization.SerializeTriggerInfoArray(TriggerArray, writer, false);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            TriggerArray = TriggerHandlerMessagesSerialization.DeserializeTriggerInfoArray(reader, false);
        }
    }
}
