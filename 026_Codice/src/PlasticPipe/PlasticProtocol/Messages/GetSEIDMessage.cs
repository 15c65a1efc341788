/*
 * Sends a user name and password as two strings after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetSEIDMessage : INetworkMessage
    {
        public string User;
        public string Password;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(User);
            writer.WriteString(Password);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            // The header goes through the zero-or-one version check rather than the zero-only
            // check most of these messages use. The two strings that follow are read the same way
            // in either case.
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            User = reader.ReadString();
            Password = reader.ReadString();
        }

        public byte Version = 0;
    }
}
