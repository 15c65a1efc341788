/*
 * Sends a name and a flag saying whether it refers to a group, after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetSEIDFromNameMessage : INetworkMessage
    {
        public string Name;
        public bool IsGroup;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(Name);
            writer.WriteBool(IsGroup);
        }

        /// <summary>
        /// Reads back in write order: header, name string, then the flag, which is the last value
        /// read.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Name = reader.ReadString();
            IsGroup = reader.ReadBoolean();
        }

        public byte Version = 0;
    }
}
