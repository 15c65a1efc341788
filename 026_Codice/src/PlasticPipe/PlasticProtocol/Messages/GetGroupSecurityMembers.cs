/*
 * Sends a group name and a recursion flag after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetGroupSecurityMembers : INetworkMessage
    {
        public string GroupName;
        public bool SolveGroupMembersRecursively;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(GroupName);
            writer.WriteBool(SolveGroupMembersRecursively);
        }

        /// <summary>
        /// The string is read before the bool because that is the write order. Reversing either
        /// side would read part of the name's bytes as the flag.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            GroupName = reader.ReadString();
            SolveGroupMembersRecursively = reader.ReadBoolean();
        }

        public byte Version = 0;
    }
}
