/*
 * Network response carrying one ReplicatedChangesetInfo. After the version byte,
 * ReplicatedChangesetInfoSerializer writes the body, and its Deserialize returns the value that
 * replaces ChangesetInfo.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplicatedChangesetInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public ReplicatedChangesetInfo ChangesetInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ReplicatedChangesetInfoSerializer.Serialize(writer, ChangesetInfo);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version must be consumed before the body, since the serializer starts reading
            // right after it.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ChangesetInfo = ReplicatedChangesetInfoSerializer.Deserialize(reader);
        }
    }
}
