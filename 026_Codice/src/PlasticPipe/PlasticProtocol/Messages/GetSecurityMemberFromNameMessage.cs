/*
 * Sends one name string after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetSecurityMemberFromNameMessage : INetworkMessage
    {
        public string Name;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(Name);
        }

        /// <summary>
        /// Reads the header, then the name, which is the only field, in the order Serialize wrote
        /// them.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Name = reader.ReadString();
        }

        public byte Version = 0;
    }
}
