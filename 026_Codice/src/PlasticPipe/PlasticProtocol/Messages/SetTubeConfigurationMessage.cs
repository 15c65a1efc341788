/*
 * Carries an optional tube configuration of user name, password, server and port. One leading
 * presence flag covers the whole configuration; when present, the three strings and the 32-bit
 * port follow without flags of their own. The subclass adds nothing, so both message types use the
 * same layout.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class PlasticTubeConfigurationResponseMessage : INetworkMessage
    {
        public byte Version = 1;
        public PlasticTubeConfiguration TubeConfiguration;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            if (TubeConfiguration == null)
            {
                writer.WriteBool(false);
                return;
            }

            writer.WriteBool(true);
            writer.WriteString(TubeConfiguration.UserName);
            writer.WriteString(TubeConfiguration.Password);
            writer.WriteString(TubeConfiguration.Server);
            writer.WriteInt32(TubeConfiguration.Port);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            // When the flag is false, TubeConfiguration is left as it was rather than reset to
            // null.
            if (!reader.ReadBoolean())
                return;

            TubeConfiguration = new PlasticTubeConfiguration(null, null, null);

            TubeConfiguration.UserName = reader.ReadString();
            TubeConfiguration.Password = reader.ReadString();
            TubeConfiguration.Server   = reader.ReadString();
            TubeConfiguration.Port     = reader.ReadInt32();
        }
    }

    public class SetTubeConfigurationMessage : PlasticTubeConfigurationResponseMessage
    {
    }
}
