/*
 * Sends cloud storage settings (credentials, container name and whether encryption is needed) as a
 * versioned response. Each string is preceded by a boolean presence flag so a null survives the
 * round trip, while the encryption flag is always written; Deserialize builds a new configuration
 * and fills it in the same order, accepting only version one.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CloudStorageConfigurationResponseMessage : INetworkMessage
    {
        public byte Version = 1;
        public CloudStorageConfiguration CloudConfiguration;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // CloudConfiguration must be non-null here; a false flag means the string is left out
            // and the reader leaves that property unset.
            writer.WriteBool(CloudConfiguration.Credentials != null);

            if (CloudConfiguration.Credentials != null)
            {
                writer.WriteString(CloudConfiguration.Credentials);
            }

            writer.WriteBool(CloudConfiguration.Container != null);

            if (CloudConfiguration.Container != null)
            {
                writer.WriteString(CloudConfiguration.Container);
            }

            writer.WriteBool(CloudConfiguration.IsEncrytionNeeded);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            CloudConfiguration = new CloudStorageConfiguration();

            if (reader.ReadBoolean())
            {
                CloudConfiguration.Credentials = reader.ReadString();
            }

            if (reader.ReadBoolean())
            {
                CloudConfiguration.Container = reader.ReadString();
            }

            CloudConfiguration.IsEncrytionNeeded = reader.ReadBoolean();
        }
    }
}
