/*
 * Sends a version byte and then one member, or nothing when the member is null. SerializeMember
 * and DeserializeMember are shared with SecurityMemberArrayResponseMessage.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A user or group (name and group flag), or null.
    /// </summary>
    public class SecurityMemberResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SecurityMember SecurityMember;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializeMember(SecurityMember, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            SecurityMember = DeserializeMember(reader);
        }

        internal static void SerializeMember(SecurityMember member, PlasticBinaryWriter writer)
        {
            // The leading bool tells whether a member follows. For example, null is written as the
            // single byte for false and read back as null.
            writer.WriteBool(member != null);
            if (member == null)
                return;

            // A null name is written as an empty string, so it comes back as "" rather than null.
            writer.WriteString(member.Name ?? string.Empty);
            writer.WriteBool(member.IsGroup);
        }

        internal static SecurityMember DeserializeMember(PlasticBinaryReader reader)
        {
            if (!reader.ReadBoolean())
                return null;

            // The name is read before the group flag, matching the order SerializeMember writes
            // them.
            string name = reader.ReadString();
            return new SecurityMember(name, reader.ReadBoolean());
        }
    }
}
