/*
 * Sends cloud storage settings based on a shared access signature and a data folder URL, plus
 * whether encryption is needed. Both strings carry a boolean presence flag so nulls round-trip,
 * the encryption flag is always written last, and Deserialize fills a new configuration in the
 * same order, accepting only version one.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CloudStorageSasConfigurationResponseMessage : INetworkMessage
    {
        public byte Version = 1;
        public CloudStorageSasConfiguration CloudConfiguration;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // CloudConfiguration must be non-null, since its members are read directly when
            // building the presence flags.
            writer.WriteBool(CloudConfiguration.SharedAccessSignature != null);
            if (CloudConfiguration.SharedAccessSignature != null)
            {
                writer.WriteString(CloudConfiguration.SharedAccessSignature);
            }

            writer.WriteBool(CloudConfiguration.DataFolderUrl != null);
            if (CloudConfiguration.DataFolderUrl != null)
            {
                writer.WriteString(CloudConfiguration.DataFolderUrl);
            }

            writer.WriteBool(CloudConfiguration.IsEncrytionNeeded);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            // A new configuration is created on every read, so any string whose flag is false
            // stays as the constructor left it.
            CloudConfiguration = new CloudStorageSasConfiguration();

            if (reader.ReadBoolean())
            {
                CloudConfiguration.SharedAccessSignature = reader.ReadString();
            }

            if (reader.ReadBoolean())
            {
                CloudConfiguration.DataFolderUrl = reader.ReadString();
            }

            CloudConfiguration.IsEncrytionNeeded = reader.ReadBoolean();
        }
    }
}
