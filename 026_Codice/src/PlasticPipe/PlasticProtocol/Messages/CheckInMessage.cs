/*
 * Carries a check-in request that names a branch and a root revision id, plus the check-in source.
 * Serialize writes a version byte, the repository id, the branch id, the root revision id and the
 * source, and Deserialize reads the same fields in the same order, accepting only version zero.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CheckInMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;
        public long RootRevId;
        public CheckinSource CiSource;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
            writer.WriteInt64(RootRevId);

            ItemHandlerMessagesSerialization.Checkin.SerializeCheckinSource(
                CiSource, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
            RootRevId = reader.ReadInt64();

            CiSource = ItemHandlerMessagesSerialization.Checkin.DeserializeCheckinSource(reader);
        }
    }
}
