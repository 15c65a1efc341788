/*
 * Sets encryption for a server: an optional server name, the encryption type as a 16-bit value,
 * and an optional password. Each optional string is preceded by a presence flag so a null survives
 * the round trip, and only version one is accepted on read.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SetServerEncryptionMessage : INetworkMessage
    {
        public byte Version = 1;
        public string Server;
        public EnumCompressionType Encryption;
        public string Password;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteBool(Server != null);

            if (Server != null)
            {
                writer.WriteString(Server);
            }

            writer.WriteInt16((short)Encryption);

            writer.WriteBool(Password != null);

            if (Password != null)
            {
                writer.WriteString(Password);
            }
        }
 
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            if (reader.ReadBoolean())
            {
                Server = reader.ReadString();
            }

            // Encryption is typed as a compression-type enum and is cast through a 16-bit value in
            // both directions.
            Encryption = (EnumCompressionType)reader.ReadInt16();

            if (reader.ReadBoolean())
            {
                Password = reader.ReadString();
            }
        }
    }
}
