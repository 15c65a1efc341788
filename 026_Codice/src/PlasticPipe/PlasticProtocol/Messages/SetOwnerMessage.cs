/*
 * Sends an object descriptor and an owner security identifier after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetOwnerMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public Codice.CM.Common.SEID Owner;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);

            // The owner is written by the security-object serializer's SEID helper, the same call
            // used for the identifier in the permission messages.
            Codice.CM.Common.Serialization.SerializedSecurityObjectManager.SerializeSEID(Owner, writer);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            // The read order mirrors Serialize: descriptor first, then owner.
            Owner = Codice.CM.Common.Serialization.SerializedSecurityObjectManager.DeserializeSEID(reader);
        }

        public byte Version = 0;
    }
}
