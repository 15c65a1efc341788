/*
 * Sends a version byte, a 32-bit count and then each member in the format of
 * SecurityMemberResponseMessage, so both messages share one member encoding.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Users or groups; a null array travels as an empty one.
    /// </summary>
    public class SecurityMemberArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SecurityMember[] SecMemberArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // A null array is sent with a count of 0 and arrives as an empty array.
            int count = SecMemberArray == null ? 0 : SecMemberArray.Length;
            writer.WriteInt32(count);

            // A null element is written as a false presence flag and comes back as null.
            for (int i = 0; i < count; i++)
                SecurityMemberResponseMessage.SerializeMember(SecMemberArray[i], writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            // The array is sized from the count read off the wire. A negative count makes the
            // array creation throw OverflowException.
            SecMemberArray = new SecurityMember[reader.ReadInt32()];

            for (int i = 0; i < SecMemberArray.Length; i++)
                SecMemberArray[i] = SecurityMemberResponseMessage.DeserializeMember(reader);
        }
    }
}
