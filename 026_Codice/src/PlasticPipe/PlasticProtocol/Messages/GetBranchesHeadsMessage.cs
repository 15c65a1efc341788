/*
 * Encodes a repository id and a BranchesFilter after a version byte. The filter goes through an
 * instance SerializedSyncObjectManager held by the message, while the id uses static
 * SerializedObjectManager helpers.
 */
using System;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetBranchesHeadsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            serializedSyncObjectManager.SerializeBranchesFilter(Filter, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Filter = serializedSyncObjectManager.DeserializeBranchesFilter(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public BranchesFilter Filter;

        /// <summary>
        /// Created once per message and used by both Serialize and Deserialize for the filter, so
        /// the filter's wire layout is whatever this manager defines.
        /// </summary>
        private SerializedSyncObjectManager serializedSyncObjectManager =
            new SerializedSyncObjectManager();
    }
}
