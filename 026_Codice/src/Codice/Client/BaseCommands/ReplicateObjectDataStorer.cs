/*
 * Serialises object data and data packets as length-prefixed records on a binary package stream,
 * and reads the packets back. WriteDataPacket and ReadDataPacket are counterparts: one writes a
 * size then raw bytes, and the other reads that size, validates it and rebuilds the packet.
 */
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    public class ReplicateObjectDataStorer
    {
        public static void WriteObjectData(
          PlasticBinaryWriter writer,
          long objId,
          ObjectDataInfo data,
          short segment)
        {
            if (data == null || data.Data == null)
                return;

            // 23 covers the fixed fields that follow the size prefix: 4 + 2 + 8 + 2 + 2 + 1 + 4
            // bytes.
            int size = 23 + data.Data.Length;

            writer.WriteInt32(size);
            writer.WriteUInt32(1u);
            writer.WriteInt16(1);
            writer.WriteInt64(objId);
            writer.WriteInt16((short)data.CompressionType);
            writer.WriteInt16(segment);
            writer.WriteBool(data.bLastSegment);
            writer.WriteInt32(data.Data.Length);
            writer.WriteBytes(data.Data);
        }

        public static void WriteDataPacket(
            PlasticBinaryWriter writer,
            DataPacket packet)
        {
            if (packet == null)
                return;

            byte[] buffer = packet.GetBuffer();
            writer.WriteInt32((int)packet.GetSize());
            writer.WriteBytes(buffer, 0, (int)packet.GetSize());
        }

        public static DataPacket ReadDataPacket(PlasticBinaryReader reader, Stream st, out uint fileNo)
        {
            int packetSize = reader.ReadInt32();
            // This value is the packet's own first field, peeked so the caller can count progress
            // without parsing the packet.
            fileNo = reader.ReadUInt32();

            // Stepping back keeps that field inside the buffer, so the packet is rebuilt from its
            // complete bytes.
            st.Seek(-4, SeekOrigin.Current);

            // Negative sizes, or sizes larger than the bytes left after the packet start, are
            // rejected before anything is allocated.
            if (packetSize < 0 || packetSize > st.Length - st.Position)
                throw new InvalidDataException(
                    string.Format("Invalid data packet size in package: {0}", packetSize));

            byte[] buffer = new byte[packetSize];
            reader.Read(buffer, 0, packetSize);

            return DataPacket.FromBuffer(buffer);
        }
    }
}
