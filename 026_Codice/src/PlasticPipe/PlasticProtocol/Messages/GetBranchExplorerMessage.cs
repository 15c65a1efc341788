/*
 * Sends a repository id and a time window, given as two Int64 tick counts, after a version byte.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetBranchExplorerMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long UtcStartTicks;
        public long UtcEndTicks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // Start and end go as raw tick values. No conversion and no check that start comes
            // before end is done here.
            writer.WriteInt64(UtcStartTicks);
            writer.WriteInt64(UtcEndTicks);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            UtcStartTicks = reader.ReadInt64();
            UtcEndTicks = reader.ReadInt64();
        }
    }
}
