/*
 * Carries an optional web admin address made of a port and an HTTPS flag, after a version byte.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class WebadminAddressMessage : INetworkMessage
    {
        public byte Version = 0;
        public WebadminAddress WebadminAddress;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            if (WebadminAddress == null)
            {
                // The flag is inverted compared with the other messages here: true means no
                // address follows.
                writer.WriteBool(true);
                return;
            }

            writer.WriteBool(false);
            writer.WriteInt32(WebadminAddress.Port);
            writer.WriteBool(WebadminAddress.IsHttps);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            if (reader.ReadBoolean())
            {
                WebadminAddress = null;
                return;
            }

            // Arguments are evaluated left to right, so the port is read before the HTTPS flag,
            // matching the writer.
            WebadminAddress = new WebadminAddress(reader.ReadInt32(), reader.ReadBoolean());
        }
    }
}
