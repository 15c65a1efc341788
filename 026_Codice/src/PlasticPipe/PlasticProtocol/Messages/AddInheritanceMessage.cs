/*
 * Sends two object descriptors and a flag. Each descriptor is written by the security
 * serialization helper after a one-byte version header, and all of it is read back in the same
 * order.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class AddInheritanceMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public Codice.CM.Common.ObjectInfo ParentAclOwnerObj;
        public bool ClearPermissions;

        /// <summary>
        /// Writes the version, the target descriptor, the parent ACL owner descriptor and then the
        /// flag. Deserialize relies on exactly this sequence, so a new field must go at the same
        /// position in both methods.
        /// </summary>
        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                SerializeObjectInfo(ObjInfo, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                SerializeObjectInfo(ParentAclOwnerObj, writer);

            writer.WriteBool(ClearPermissions);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            ParentAclOwnerObj = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            ClearPermissions = reader.ReadBoolean();
        }

        public byte Version = 0;
    }
}
