/*
 * Network response carrying a RepositoryServerInfo. The version byte comes first, then
 * ObjectSerialization writes the server info, and Deserialize reads both back in that order into
 * RepServerInfo.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RepositoryServerInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepositoryServerInfo RepServerInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeRepositoryServerInfo(
                RepServerInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepServerInfo =
                ObjectSerialization.DeserializeRepositoryServerInfo(reader);
        }
    }
}
