/*
 * Sends an optional pattern string, preceded by a presence flag so that a null pattern can be told
 * apart on the wire.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetSecurityMembersFromPattern : INetworkMessage
    {
        public string Pattern;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteBool(Pattern != null);
            if (Pattern != null)
                writer.WriteString(Pattern);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // When the flag is false nothing more is read, and Pattern keeps its prior value,
            // which is null on a new instance.
            if (reader.ReadBoolean())
                Pattern = reader.ReadString();
        }

        public byte Version = 0;
    }
}
