/*
 * Network response carrying a SEIDWorkingMode as a single byte, after a version byte that defaults
 * to 1.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SEIDWorkingModeResponseMessage : INetworkMessage
    {
        public byte Version = 1;

        public SEIDWorkingMode SEIDWorkingMode;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The enum is narrowed to a byte. On reading, any byte is cast back to the enum,
            // whether or not it names a defined member.
            writer.WriteByte((byte)SEIDWorkingMode);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            SEIDWorkingMode = (SEIDWorkingMode)reader.ReadByte();
        }
    }
}
