/*
 * Encodes a GUID, a 64-bit Offset and a byte array prefixed by its Int32 length, all after a
 * version byte that must be 0 when read. The array is read back in bounded chunks.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class SendPackageMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(Guid, writer);

            writer.WriteInt64(Offset);

            writer.WriteInt32(Data.Length);
            writer.WriteBytes(Data, 0, Data.Length);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Guid = SerializedObjectManager.DeserializeGUID(reader);

            Offset = reader.ReadInt64();

            int arrayLength = reader.ReadInt32();
            Data = ReadData(reader, arrayLength);
        }

        private static byte[] ReadData(PlasticBinaryReader reader, int length)
        {
            if (length < 0)
                throw new InvalidDataException(
                    string.Format("Invalid package data length {0}.", length));

            // Bytes accumulate in a MemoryStream that grows with what actually arrives, rather
            // than allocating the declared length up front. For a length of 150000 the loop reads
            // 65536, 65536 and then 18928 bytes.
            using (MemoryStream data = new MemoryStream())
            {
                while (data.Length < length)
                {
                    int chunkSize = (int)Math.Min(length - data.Length, READ_CHUNK_SIZE);
                    byte[] chunk = reader.ReadBytes(chunkSize);
                    data.Write(chunk, 0, chunk.Length);

                    // A chunk shorter than requested ends the loop, so the returned array may be
                    // shorter than the declared length.
                    if (chunk.Length < chunkSize)
                        break;
                }

                return data.ToArray();
            }
        }

        const int READ_CHUNK_SIZE = 64 * 1024;

        public byte Version = 0;
        public Guid Guid;
        public long Offset;
        public byte[] Data;
    }
}
