/*
 * Encodes only a version byte and a repository id. A version other than 0 is rejected on reading
 * with MethodVersionNotSupportedException.
 */
using System;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetMarkerListMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // RepId is read only after the version check passes, so a rejected message leaves
            // RepId unchanged.
            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }

        public byte Version = 0;
        public RepId RepId;
    }
}
