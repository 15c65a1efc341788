/*
 * Sends an object descriptor and a security identifier after a version header, each through its
 * own serialization helper.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RemovePermissionsMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public Codice.CM.Common.SEID SEID;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);

            // The SEID is written by the security-object helper, not the message helper class, and
            // Deserialize must call the matching DeserializeSEID at the same position. Both
            // helpers write to one stream with no separator, so their outputs simply follow each
            // other.
            Codice.CM.Common.Serialization.SerializedSecurityObjectManager.SerializeSEID(SEID, writer);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               DeserializeObjectInfo(reader);

            SEID = Codice.CM.Common.Serialization.SerializedSecurityObjectManager.DeserializeSEID(reader);
        }

        public byte Version = 0;
    }
}
