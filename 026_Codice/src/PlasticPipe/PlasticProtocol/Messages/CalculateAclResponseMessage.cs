/*
 * Sends an ACL description, a length-prefixed array of ACL entries and an ownership flag, all
 * after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CalculateAclResponseMessage : INetworkMessage
    {
        public Codice.CM.Common.AclInfo AclInfo;
        public Codice.CM.Common.AclEntry[] CalculatedPermissions;
        public bool IsOwner;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeAclInfo(AclInfo, writer);

            // The Int32 count lets Deserialize size the array before it reads any entries.
            // CalculatedPermissions must be non-null here, since its Length is read; an empty
            // array writes only a count of 0.
            writer.WriteInt32(CalculatedPermissions.Length);
            for (int i = 0; i < CalculatedPermissions.Length; i++)
            {
                PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                   SerializeAclEntry(CalculatedPermissions[i], writer);
            }

            writer.WriteBool(IsOwner);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            AclInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               DeserializeAclInfo(reader);

            // For example, a count of 3 allocates three slots and reads three entries before the
            // flag. Reading too few or too many entries would put IsOwner onto the wrong bytes.
            int totalAcls = reader.ReadInt32();
            CalculatedPermissions = new Codice.CM.Common.AclEntry[totalAcls];
            for (int i = 0; i < totalAcls; i++)
            {
                CalculatedPermissions[i] = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                   DeserializeAclEntry(reader);
            }

            IsOwner = reader.ReadBoolean();
        }

        public byte Version = 0;
    }
}
