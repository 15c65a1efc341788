/*
 * Wraps a DataPacket as a version byte, an Int32 size and the packet's bytes; on reading, the
 * packet fills itself from the reader.
 */
using PlasticPipe;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{

    public class DataPacketMessage : INetworkMessage
    {
        public byte Version = 0;

        public DataPacket DataPacket;

        public void Serialize(PlasticBinaryWriter writer)
        {

            // ReleaseBuffer runs in finally so the packet's buffer is released even if a write
            // throws; a null packet writes only the version and a zero size.
            try {
            MethodVersion.Serialize(writer, Version);

            if (DataPacket == null)
            {
                writer.WriteInt32(0);
                return;
            }

            byte[] aux = DataPacket.GetBuffer();

            // Only the first GetSize bytes of the buffer are sent, so the buffer may hold more
            // than the data.
            writer.WriteInt32((int)DataPacket.GetSize());
            writer.WriteBytes(aux, 0, (int)DataPacket.GetSize());
            } finally {
                if (DataPacket != null)
                    DataPacket.ReleaseBuffer();
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            DataPacket = new DataPacket();
            DataPacket.InitFromReader(reader);
        }
    }
}
