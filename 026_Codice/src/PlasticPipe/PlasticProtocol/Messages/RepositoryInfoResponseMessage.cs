/*
 * Network response carrying a RepositoryInfo after the version byte; ObjectSerialization encodes
 * and decodes it.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RepositoryInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepositoryInfo RepInfo;
        /// <summary>
        /// Neither Serialize nor Deserialize touches this field, so it does not travel over the
        /// wire and keeps whatever value was set locally.
        /// </summary>
        public Exception Exception;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeRepositoryInfo(RepInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepInfo = ObjectSerialization.DeserializeRepositoryInfo(reader);
        }
    }
}
