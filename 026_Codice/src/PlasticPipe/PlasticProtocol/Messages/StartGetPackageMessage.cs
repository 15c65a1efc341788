/*
 * Network message carrying a RepositoryInfo, a branch GUID and ReplicationParameters, each written
 * by a different helper after the version byte.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class StartGetPackageMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepositoryInfo RepInfo;
        public Guid Branch;
        public ReplicationParameters ReplicationParameters;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // This class writes no tags between the three values, so Deserialize must read them in
            // exactly this order: repository info, then GUID, then parameters.
            ObjectSerialization.SerializeRepositoryInfo(RepInfo, writer);
            SerializedObjectManager.SerializeGUID(Branch, writer);
            ReplicationParametersSerializer.SerializeReplicationParameters(
                ReplicationParameters, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepInfo = ObjectSerialization.DeserializeRepositoryInfo(reader);
            Branch = SerializedObjectManager.DeserializeGUID(reader);
            // ReplicationParametersSerializer returns a new object that replaces the field.
            ReplicationParameters = ReplicationParametersSerializer.
                DeserializeReplicationParameters(reader);
        }
    }
}
