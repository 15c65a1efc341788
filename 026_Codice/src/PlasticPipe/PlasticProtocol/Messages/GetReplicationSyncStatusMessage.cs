/*
 * Encodes two RepositoryInfo values, a Credentials value and a BranchesFilter after a version
 * byte, using three serializers: static ObjectSerialization helpers for the repository infos,
 * static SerializedSecurityObjectManager calls for the credentials, and an instance
 * SerializedSyncObjectManager for the filter. Deserialize reads the fields in exactly the order
 * Serialize writes them, so swapping any two calls would misread the stream.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetReplicationSyncStatusMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // serialize local rep info
            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization
                .SerializeRepositoryInfo(RepInfo, writer);

            // serialize remote rep info
            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization
                .SerializeRepositoryInfo(RemoteRepInfo, writer);

            // serialize remote auth
            SerializedSecurityObjectManager.SerializeCredentials(RemoteAuth, writer);

            serializedSyncObjectManager.SerializeBranchesFilter(Filter, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Only version 0 is accepted; any other byte throws before the repository infos are
            // read.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization
                .DeserializeRepositoryInfo(reader);

            RemoteRepInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization
                .DeserializeRepositoryInfo(reader);

            RemoteAuth = SerializedSecurityObjectManager.DeserializeCredentials(reader);

            Filter = serializedSyncObjectManager.DeserializeBranchesFilter(reader);
        }

        public byte Version = 0;
        public RepositoryInfo RepInfo;
        public RepositoryInfo RemoteRepInfo;
        public Credentials RemoteAuth;
        public BranchesFilter Filter;

        /// <summary>
        /// One manager per message instance, shared by Serialize and Deserialize for the filter.
        /// </summary>
        private SerializedSyncObjectManager serializedSyncObjectManager =
            new SerializedSyncObjectManager();
    }
}
