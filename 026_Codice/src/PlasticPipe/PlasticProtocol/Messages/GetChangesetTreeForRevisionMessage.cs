/*
 * Sends a repository id, a revision id and tree options behind a version byte, and reads them back
 * in that order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetChangesetTreeForRevisionMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long RevId;
        public TreeOptions Options;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(RevId);
            // The options are narrowed to one byte, so only values that fit in a byte round trip.
            // The cast back on read is not checked against defined members.
            writer.WriteByte((byte)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            RevId = reader.ReadInt64();
            Options = (TreeOptions)reader.ReadByte();
        }
    }
}
