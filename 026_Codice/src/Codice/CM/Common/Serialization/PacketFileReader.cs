/*
 * Reads and writes file-data records inside a packet buffer. Each record is an Int16 marker,
 * object id, compression code, segment number, last-segment flag, Int32 length and then the raw
 * bytes. A reader instance wraps one packet and skips the packet's 4-byte header once. It then
 * walks the records in order through one shared BinaryReader, so every read advances a single
 * position that Reset rewinds. All read paths go through DoReadFileData, which checks the header
 * and length and then, by ReadOptions flags, skips the payload, reads it plainly or hands it to
 * the packet's crypto handler.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Codice.CM.Common.Serialization
{
    public class PacketFileReader
    {
        /// <summary>
        /// An empty packet has no header, so nothing is skipped and Eof is already true.
        /// </summary>
        internal PacketFileReader(DataPacket packet, bool bFailOnNotDecryptedData)
        {
            mPacket = packet;
            mbFailOnNotDecryptedData = bFailOnNotDecryptedData;
            mData = new MemoryStream(mPacket.GetBuffer());
            mReader = new BinaryReader(mData);
            if (!Eof())
                mReader.ReadUInt32(); //skip magic number
        }

        /// <summary>
        /// Only ReadData is set, so no buffer is allocated: when the payload is plain, data.Data
        /// must already hold at least the record's length in bytes.
        /// </summary>
        public static int ReadFileData(
            BinaryReader reader, ref FileData data)
        {
            return DoReadFileData(ref data, reader, null, ReadOptions.ReadData);
        }

        /// <summary>
        /// AllocateBuffer creates an array of exactly the record length; a zero-length record
        /// yields an empty array rather than null.
        /// </summary>
        public static FileData ReadFileData(
            BinaryReader reader)
        {
            FileData result = new FileData();
            DoReadFileData(ref result, reader, null,
                ReadOptions.ReadData | ReadOptions.AllocateBuffer);
            return result;
        }

        public static void WriteFileData(
            FileData data, int dataSize, PlasticBinaryWriter writer)
        {
            WriteFile(
                data.objId,
                data.compression,
                data.segment,
                data.bLastSegment,
                data.Data,
                dataSize,
                writer);
        }

        /// <summary>
        /// Writes the same layout that DoReadFileData expects; the leading 1 matches MAGIC.
        /// </summary>
        public static void WriteFile(
            long objId,
            short compression,
            ulong segment,
            bool bLastSegment,
            byte[] data,
            int dataSize,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt16(1);
            writer.WriteInt64(objId);
            writer.WriteInt16(compression);
            writer.WriteUInt64(segment);
            writer.WriteBool(bLastSegment);
            // A null array or a zero size writes length 0 and no bytes, which the reader turns
            // into an empty payload.
            if (data == null || dataSize == 0)
            {
                writer.WriteInt32(0);
                return;
            }
            writer.WriteInt32(dataSize);
            writer.WriteBytes(data, 0, dataSize);
        }

        /// <summary>
        /// Returns the payload length: the declared length when the payload is skipped or read
        /// plainly, or whatever the crypto handler reports. With a bool stored as one byte, the
        /// header takes 25 bytes (2+8+2+8+1+4) before the payload.
        /// </summary>
        internal static int DoReadFileData(
            ref FileData result,
            BinaryReader reader,
            CryptoDataHandler cryptoHandler,
            ReadOptions options)
        {
            short magic = reader.ReadInt16();
            CmAssert.AssertTrue(magic == MAGIC);
            result.objId = reader.ReadInt64();
            result.compression = reader.ReadInt16();
            result.segment = reader.ReadUInt64();
            result.bLastSegment = reader.ReadBoolean();
            int dataSize = reader.ReadInt32();

            CheckDataSize(reader, dataSize, result.objId);

            // Without ReadData the payload is skipped by seeking, which needs a seekable stream;
            // the header fields above are still filled in.
            if ((options & ReadOptions.ReadData) == 0)
            {
                //skip data
                reader.BaseStream.Seek(dataSize, SeekOrigin.Current);
                return dataSize;
            }

            return GetData(
                ref result, reader, dataSize, cryptoHandler, options);
        }

        /// <summary>
        /// Example: with stream length 100 and position 40, a declared size of 70 exceeds the 60
        /// bytes left and throws. On a non-seekable stream only a negative size is rejected.
        /// </summary>
        static void CheckDataSize(BinaryReader reader, int size, long objId)
        {
            Stream stream = reader.BaseStream;

            bool bExceedsStream = stream.CanSeek &&
                size > stream.Length - stream.Position;

            if (size < 0 || bExceedsStream)
                throw new CmException("REPLICATION_DATA_CORRUPTED",
                    "Invalid data size " + size + " for object " + objId);
        }

        static int GetData(
            ref FileData result,
            BinaryReader reader,
            int size,
            CryptoDataHandler cryptoHandler,
            ReadOptions options)
        {
            // A zero-length payload never reaches the crypto handler.
            if (size == 0)
                return GetEmtpyData(ref result, options);

            if (cryptoHandler == null)
                return GetPlainData(ref result, reader, size, options);

            return GetCypheredData(
                ref result, reader, size, cryptoHandler, options);
        }

        /// <summary>
        /// Without AllocateBuffer the caller's Data array is left as it was.
        /// </summary>
        static int GetEmtpyData(
            ref FileData result,
            ReadOptions options)
        {
            if (IsReadOptionEnabled(options, ReadOptions.AllocateBuffer))
                result.Data = new byte[0];

            return 0;
        }

        static int GetPlainData(
            ref FileData result,
            BinaryReader reader,
            int size,
            ReadOptions options)
        {
            CheckPlainData(ref result, options);

            if (IsReadOptionEnabled(options, ReadOptions.AllocateBuffer))
                result.Data = new byte[size];

            int read = 0;
            // Read can return fewer bytes than asked, so this loops until size bytes have arrived;
            // a zero return means the stream ended early.
            while (read < size)
            {
                int n = reader.Read(result.Data, read, size - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }

            return size;
        }

        static int GetCypheredData(
            ref FileData result,
            BinaryReader reader,
            int size,
            CryptoDataHandler cryptHandler,
            ReadOptions options)
        {
            // The handler may return a length different from the declared one, and it also maps
            // the compression code afterwards.
            size = cryptHandler.ReadCypheredData(ref result, reader, size,
                IsReadOptionEnabled(options, ReadOptions.AllocateBuffer));

            result.compression = cryptHandler.GetCompression(result.compression);

            return size;
        }

        /// <summary>
        /// Applies only with FailOnNotDecryptedData set. A record whose compression code marks it
        /// as encrypted, read without a crypto handler, then throws instead of returning
        /// undecrypted bytes.
        /// </summary>
        static void CheckPlainData(ref FileData result, ReadOptions options)
        {
            if (!IsReadOptionEnabled(options,
                    ReadOptions.FailOnNotDecryptedData))
                return;

            if (!CryptoDataHandler.IsEncrypted(result.compression))
                return;

            throw new CmException("CANNOT_DECRYPT_DATA", result.objId);
        }

        /// <summary>
        /// True only when every bit of option is set in options.
        /// </summary>
        static bool IsReadOptionEnabled(
            ReadOptions options, ReadOptions option)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// Compares against the packet's reported size rather than the stream length.
        /// </summary>
        public bool Eof()
        {
            return mData.Position == mPacket.GetSize();
        }

        public FileData ReadFileData()
        {
            FileData result = new FileData();

            ReadOptions options = ReadOptions.ReadData | ReadOptions.AllocateBuffer;

            if (mbFailOnNotDecryptedData)
                options |= ReadOptions.FailOnNotDecryptedData;

            DoReadFileData(ref result, mReader,
                mPacket.CryptoDataHandler, options);

            return result;
        }

        public int ReadFileMetadata(ref FileData data)
        {
            return DoReadFileData(ref data, mReader, null, ReadOptions.None);
        }

        /// <summary>
        /// Reads every header from the current position to the end, skipping payloads. It then
        /// rewinds to the first record, so a later read starts at the beginning.
        /// </summary>
        public FileData[] ReadFileMetadatas()
        {
            List<FileData> fileData = new List<FileData>();

            while (!Eof())
            {
                FileData data = new FileData();
                DoReadFileData(ref data, mReader,
                    mPacket.CryptoDataHandler, ReadOptions.None);

                fileData.Add(data);
            }

            Reset();

            return fileData.ToArray();
        }

        /// <summary>
        /// After this both stream fields are null, so Eof, Reset and the read methods can no longer
        /// be used.
        /// </summary>
        public void CloseRead()
        {
            if (mReader != null)
            {
                mReader.Close();
                mReader = null;
            }

            if (mData != null)
            {
                mData.Close();
                mData = null;
            }
        }

        public void Reset()
        {
            // 4 is the length of the packet header that the constructor skips.
            mReader.BaseStream.Seek(4, SeekOrigin.Begin);
        }

        /// <summary>
        /// Uses a separate reader over the same buffer, so the current read position is not moved;
        /// only the first record's last-segment flag is returned.
        /// </summary>
        public bool BigPacketIsLast()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(mPacket.GetBuffer()));
            reader.ReadUInt32();  //magic number
            reader.ReadInt16();  //iD
            reader.ReadInt64();  //objId
            reader.ReadInt16();  //compression
            reader.ReadInt64();  //segment
            bool result = reader.ReadBoolean();

            reader.Close();

            return result;
        }
        /// <summary>
        /// Like the static ref overload, no buffer is allocated, but the packet's crypto handler
        /// and the fail option are applied.
        /// </summary>
        public int ReadFileData(ref FileData data)
        {
            ReadOptions options = ReadOptions.ReadData;

            if (mbFailOnNotDecryptedData)
                options |= ReadOptions.FailOnNotDecryptedData;

            return DoReadFileData(ref data, mReader,
                mPacket.CryptoDataHandler, options);
        }

        public struct FileData
        {
            public long objId;
            public short compression;
            public ulong segment;
            public bool bLastSegment;
            public byte[] Data;
            /// <summary>
            /// Tests only bit 256 of the compression code.
            /// </summary>
            public bool IsArchivedData() {const short ArchivedDataIndicator = 256; return (compression & ArchivedDataIndicator) == ArchivedDataIndicator; }
        }

        /// <summary>
        /// Options are combined as bits; None reads only the header and skips the payload.
        /// </summary>
        [Flags]
        internal enum ReadOptions
        {
            None = 0,
            ReadData = 1,
            AllocateBuffer = 2,
            FailOnNotDecryptedData = 4,
        }

        const short MAGIC = 1;

        DataPacket mPacket;
        bool mbFailOnNotDecryptedData;

        MemoryStream mData;
        BinaryReader mReader;
    }
}
