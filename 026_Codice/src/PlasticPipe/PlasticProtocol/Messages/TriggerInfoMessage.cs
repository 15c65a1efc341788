using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A message that carries one trigger: the create, update and delete requests and the
    /// single-trigger reply.
    /// </summary>
    public abstract class TriggerInfoMessage : INetworkMessage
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
