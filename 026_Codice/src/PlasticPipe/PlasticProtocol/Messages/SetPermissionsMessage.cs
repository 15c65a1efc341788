/*
 * Sends an object descriptor, a security identifier and four permission sets after a version
 * header. The sets travel as Int32 values, cast to int on write and back on read, in the fixed
 * order granted, denied, override granted, override denied.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetPermissionsMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public Codice.CM.Common.SEID SEID;
        public Codice.CM.Common.Permissions PermissionsGranted;
        public Codice.CM.Common.Permissions PermissionsDenied;
        public Codice.CM.Common.Permissions PermissionsOverrideGranted;
        public Codice.CM.Common.Permissions PermissionsOverrideDenied;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);

            Codice.CM.Common.Serialization.SerializedSecurityObjectManager.SerializeSEID(SEID, writer);
            // The cast keeps whatever bit pattern the value holds, so each set reads back
            // unchanged as long as it fits in an Int32.
            writer.WriteInt32((int)PermissionsGranted);
            writer.WriteInt32((int)PermissionsDenied);
            writer.WriteInt32((int)PermissionsOverrideGranted);
            writer.WriteInt32((int)PermissionsOverrideDenied);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               DeserializeObjectInfo(reader);

            SEID = Codice.CM.Common.Serialization.SerializedSecurityObjectManager.DeserializeSEID(reader);
            // These four reads must follow the exact write sequence. All four have the same type,
            // so a swapped pair would still compile but would grant what was meant to be denied.
            PermissionsGranted = (Codice.CM.Common.Permissions)reader.ReadInt32();
            PermissionsDenied = (Codice.CM.Common.Permissions)reader.ReadInt32();
            PermissionsOverrideGranted = (Codice.CM.Common.Permissions)reader.ReadInt32();
            PermissionsOverrideDenied = (Codice.CM.Common.Permissions)reader.ReadInt32();
        }

        public byte Version = 0;
    }
}
