/*
 * Sends one revision's info together with its checked-out flag, behind a version byte.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetAnnotateMessage : INetworkMessage
    {
        public byte Version = 0;

        public RevisionInfo RevisionInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleRevisionInfo(RevisionInfo, writer);

            // CheckedOut follows the revision info as its own bool. On read it is set back onto
            // the RevisionInfo just deserialized, so RevisionInfo must not be null when
            // serializing.
            writer.WriteBool(RevisionInfo.CheckedOut);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RevisionInfo = ObjectSerialization.DeserializeSingleRevisionInfo(reader);

            RevisionInfo.CheckedOut = reader.ReadBoolean();
        }
    }
}
