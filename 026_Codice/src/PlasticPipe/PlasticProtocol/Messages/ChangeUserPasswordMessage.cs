/*
 * Sends the old and new password as two strings after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ChangeUserPasswordMessage : INetworkMessage
    {
        public string OldPassword;
        public string NewPassword;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(OldPassword);
            writer.WriteString(NewPassword);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The strings come back in write order, old first. Both are plain strings with no tag,
            // so swapping these two reads would silently exchange the values.
            OldPassword = reader.ReadString();
            NewPassword = reader.ReadString();
        }

        public byte Version = 0;
    }
}
