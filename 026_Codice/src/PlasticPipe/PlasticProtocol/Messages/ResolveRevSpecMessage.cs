/*
 * Sends a repository id and a revision spec behind a version byte, and reads them back in the same
 * order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ResolveRevSpecMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public RevSpec Spec;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The spec's wire layout is defined by ItemHandlerMessagesSerialization, and
            // DeserializeRevSpec is its matching reader on the other side.
            ItemHandlerMessagesSerialization.SerializeRevSpec(Spec, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Spec = ItemHandlerMessagesSerialization.DeserializeRevSpec(reader);
        }
    }
}
