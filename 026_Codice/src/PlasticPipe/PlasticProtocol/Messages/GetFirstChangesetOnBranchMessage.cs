/*
 * Sends a repository id and a branch id behind a version byte, and reads them back in that order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetFirstChangesetOnBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The branch id goes as a plain Int64 with no range check.
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            BranchId = reader.ReadInt64();
        }
    }
}
