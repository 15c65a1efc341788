/*
 * Pairs a source side, given as a RepId and a branch GUID, with a destination side, given as a
 * RepositoryInfo and credentials, all after a version byte. Serialize writes these four fields in
 * declaration order, and Deserialize reads them back the same way, throwing if the version byte is
 * not 0.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetPendingChangesetsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(SrcRepId, writer);

            SerializedObjectManager.SerializeGUID(SrcBranch, writer);

            ObjectSerialization.SerializeRepositoryInfo(DstRepInfo, writer);

            DstAuth.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            SrcRepId = SerializedObjectManager.DeserializeRepId(reader);

            SrcBranch = SerializedObjectManager.DeserializeGUID(reader);

            DstRepInfo = ObjectSerialization.DeserializeRepositoryInfo(reader);

            // The credentials wrapper is recreated and then fills itself from the stream.
            DstAuth = new SerializedCredentials(null);
            DstAuth.Deserialize(reader);
        }

        public byte Version = 0;

        public RepId SrcRepId;
        public Guid SrcBranch;

        public RepositoryInfo DstRepInfo;
        public SerializedCredentials DstAuth;
    }
}
