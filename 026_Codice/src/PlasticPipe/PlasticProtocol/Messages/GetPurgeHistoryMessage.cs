/*
 * Carries a purge history query (start offset, limit, sort order and option flags), written after
 * the version byte and read back in the same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Purge;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetPurgeHistoryMessage : INetworkMessage 
    {
        public int Start;
        public int Limit;
        public OrderType Sort;
        public PurgeHistoryOptions Options;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteInt32(Start);
            writer.WriteInt32(Limit);
            // Sort travels as one byte and Options as an Int32, so OrderType values must fit in a
            // byte to survive the round trip.
            writer.WriteByte((byte)Sort);
            writer.WriteInt32((int)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Start = reader.ReadInt32();
            Limit = reader.ReadInt32();
            Sort = (OrderType)reader.ReadByte();
            Options = (PurgeHistoryOptions)reader.ReadInt32();
        }

        public byte Version = 0;
    }
}
