/*
 * Network response carrying an array of RepositoryInfo. After the version byte,
 * RepositoryHandlerMessagesSerialization writes and reads the whole array, rather than
 * ObjectSerialization as for a single RepositoryInfo.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RepositoryListInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepositoryInfo[] RepInfoArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            RepositoryHandlerMessagesSerialization.SerializeRepositoryInfoArray(
                RepInfoArray, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // Deserialize replaces RepInfoArray with the array the helper returns.
            RepInfoArray = RepositoryHandlerMessagesSerialization.DeserializeRepositoryInfoArray(reader);
        }
    }
}
