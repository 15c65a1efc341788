/*
 * Holds a length-counted byte buffer used as a packet of serialized objects, plus a writer that
 * fills it and a reader that indexes its items by object id. A packet is in the writing state
 * while mSize is -1, between GetWriter and DataPacketWriter.EndWrite. Otherwise it is readable
 * with mSize bytes, and the reader entry points assert that state. Each written item is a tag (1
 * for data, 0 for a directory) followed by its fields. The item count is written first as a
 * placeholder and patched at the end. Buffers taken from the shared pool are returned by
 * ReleaseBuffer, either after ObjectInfoReader parses the packet or from the finalizer.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;

using Codice.CM.Common.Merge;
using Codice.LogWrapper;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// This may be internal but it sits in the public namespace for python's interop
    /// </summary>
    [Serializable]
    public class DataPacket : ISerializable
    {
        /// <summary>
        /// Process-wide default: packets created while this is true write a null entry in
        /// GetObjectData until EnableSerialize is called on them.
        /// </summary>
        public static bool CustomChannel = false;

        public DataPacket()
        {
            mbSerialize = !CustomChannel;
        }

        internal CryptoDataHandler CryptoDataHandler { get { return mCryptoDataHandler; } }

        /// <summary>
        /// With both arguments null, no handler is kept, and DataPacketWriter writes payloads and
        /// compression values unchanged.
        /// </summary>
        public void SetCryptoInfo(IDataDecryptor decryptor, IDataEncryptor encryptor)
        {
            if (decryptor == null && encryptor == null)
            {
                mCryptoDataHandler = null;
                return;
            }

            mCryptoDataHandler = new CryptoDataHandler(decryptor, encryptor);
        }

        public void EnableFailOnNotDecryptedData()
        {
            mbFailOnNotDecryptedData = true;
        }

        public void DisableFailOnNotDecryptedData()
        {
            mbFailOnNotDecryptedData = false;
        }

        public PacketFileReader GetReader()
        {
            CmAssert.AssertTrue(mSize > -1);

            return new PacketFileReader(this, mbFailOnNotDecryptedData);
        }

        /// <summary>
        /// Takes a pooled buffer if the packet has none yet and switches to the writing state.
        /// Asserting mSize != -1 rejects a second writer while one is still open.
        /// </summary>
        public DataPacketWriter GetWriter()
        {
            CmAssert.AssertTrue(mSize != -1);

            AllocateBuffer();

            mSize = -1;
            return new DataPacketWriter(this);
        }

        public ObjectInfoReader GetObjectReader()
        {
            CmAssert.AssertTrue(mSize > -1);

            return new ObjectInfoReader(this);
        }

        public byte[] GetBuffer()
        {
            return mBuffer;
        }

        /// <summary>
        /// Only a buffer this packet took from the pool is returned. Buffers handed in through
        /// FromBuffer, InitFromBuffer or deserialization are left alone.
        /// </summary>
        public void ReleaseBuffer()
        {
            if (!mBufferAllocated)
                return;

            Codice.Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(mBuffer);
            mBuffer = null;
        }

        /// <summary>
        /// Stores the caller's array itself as the packet contents, so the packet is readable
        /// straight away with the whole array as its data.
        /// </summary>
        public static DataPacket FromBuffer(byte[] buffer)
        {
            return new DataPacket()
            {
                mBuffer = buffer,
                mSize = buffer.Length
            };
        }

        public void InitFromBuffer(byte[] buffer)
        {
            mBuffer = buffer;
            mSize = buffer.Length;
        }

        /// <summary>
        /// Reads an Int32 length prefix, then that many bytes into the buffer already in hand,
        /// pooled or set earlier. A prefix of -1, or one larger than that buffer, throws
        /// InvalidDataException before any payload is read.
        /// </summary>
        public void InitFromReader(PlasticBinaryReader reader)
        {
            AllocateBuffer();

            int size = reader.ReadInt32();

            if (size < 0 || size > mBuffer.Length)
                throw new InvalidDataException(string.Format(
                    "Invalid data packet size: {0}", size));

            mSize = size;

            reader.Read(mBuffer, 0, (int)mSize);
        }

        internal bool IsWriting()
        {
            return (mSize == -1);
        }

        public long GetSize()
        {
            return mSize;
        }

        public void EnableSerialize()
        {
            mbSerialize = true;
        }

        internal void SetSize(long size)
        {
            mSize = size;
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A non-serializing packet stores a null entry, and the deserializing constructor then
            // leaves the buffer null and the size at 0.
            if (!mbSerialize)
            {
                info.AddValue("data", null);
                return;
            }

            // Only the first mSize bytes are copied, so the unused tail of a larger pooled buffer
            // is not serialized.
            byte[] data = new byte[mSize];

            Buffer.BlockCopy(mBuffer, 0, data, 0, (int)mSize);

            info.AddValue("data", data);
        }

        protected DataPacket(SerializationInfo info, StreamingContext context)
        {
            mBuffer = (byte[])info.GetValue("data", typeof(System.Byte[]));

            if (mBuffer != null)
            {
                mSize = mBuffer.Length;
            }
        }

        void AllocateBuffer()
        {
            if (mBuffer != null)
                return;

            mBufferAllocated = true;

            mBuffer = Codice.Utils.Buffers.FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(5 * 1024 * 1024);
        }

        /// <summary>
        /// Returns a packet of sizeMBytes megabytes of reproducible pseudo-random bytes, and an
        /// empty packet for sizes outside 0 to 4. The 4 MB source is built once under syncLock and
        /// shared. A full-size request wraps that shared array itself, while smaller ones copy its
        /// prefix. For example, 2 gives 2,097,152 bytes equal to the first 2 MB of the source.
        /// </summary>
        public static DataPacket GetIOStatsDataPacket(int sizeMBytes)
        {
            // protocol limited at 4 Mb
            if (sizeMBytes < 0 || sizeMBytes > MaxPacketSizeInMB)
                return DataPacket.FromBuffer(new byte[0]);

            lock (syncLock)
            {
                if (mIOStatsRandomBuffer == null)
                    mIOStatsRandomBuffer = InitIOStatsDataPacket();
            }

            if (sizeMBytes == MaxPacketSizeInMB)
                return DataPacket.FromBuffer(mIOStatsRandomBuffer);

            byte[] smallDummyData = new byte[sizeMBytes * 1024 * 1024];
            Array.Copy(mIOStatsRandomBuffer, smallDummyData, smallDummyData.Length);
            return DataPacket.FromBuffer(smallDummyData);
        }

        /// <summary>
        /// The fixed seed makes every call produce the same bytes for a given runtime.
        /// </summary>
        private static byte[] InitIOStatsDataPacket()
        {
            byte[] dummyData = new byte[MaxPacketSizeInBytes];

            Random random = new Random(IOStatsSeed);

            random.NextBytes(dummyData);

            return dummyData;
        }

        ~DataPacket()
        {
            ReleaseBuffer();
        }

        static object syncLock = new object();

        byte[] mBuffer = null;

        /// <summary>
        /// -1 while a writer is open; otherwise the number of valid bytes in mBuffer.
        /// </summary>
        long mSize = 0;

        bool mBufferAllocated = false;

        bool mbSerialize = true;

        const string SERIALIZATION_INFO_NAME_VALUE = "data";
        const int IOStatsSeed = 0x1FFFFF;

        const int MaxPacketSizeInMB = 4;
        const int MaxPacketSizeInBytes = 4 * 1024 * 1024;

        private static byte[] mIOStatsRandomBuffer;

        private CryptoDataHandler mCryptoDataHandler;

        bool mbFailOnNotDecryptedData = false;
    }

    /// <summary>
    /// This may be internal but it sits in the public namespace for python's interop
    /// </summary>
    public class DataPacketWriter
    {
        static readonly ILog log = LogManager.GetLogger("DataPacket");

        /// <summary>
        /// Writes over the packet's existing buffer through a fixed-capacity MemoryStream, so
        /// output cannot grow past that buffer. The leading UInt32 is a placeholder count of zero
        /// that EndWrite overwrites.
        /// </summary>
        internal DataPacketWriter(DataPacket packet)
        {
            mPacket = packet;

            mData = new System.IO.MemoryStream(mPacket.GetBuffer());
            mWriter = new PlasticBinaryWriter(mData);

            mWriter.WriteUInt32(mCount);
        }

        public void WriteData(long fidobj, short compression,
            ulong segment, bool bLast, byte[] data)
        {
            WriteData(fidobj, compression, segment, bLast, data, data.Length);
        }

        /// <summary>
        /// Data record layout: Int16 tag 1, Int64 object id, Int16 compression, UInt64 segment and
        /// a bool last-segment flag, then an Int32 length and the bytes. With a crypto handler, the
        /// compression value is adjusted and the payload is written by the handler, keeping the two
        /// consistent. An empty payload is written as length 0 without touching the handler.
        /// </summary>
        public void WriteData(
            long fidobj, 
            short compression,
			ulong segment, 
            bool bLast, 
            byte[] data,
            int dataLen)
        {
            mCount++;

            mWriter.WriteInt16(1);
            mWriter.WriteInt64(fidobj);
            WriteCompression(compression);
            mWriter.WriteUInt64(segment);
            mWriter.WriteBool(bLast);

            if (dataLen == 0)
            {
                mWriter.WriteInt32(0);
                return;
            }

            if (mPacket.CryptoDataHandler == null)
            {
                mWriter.WriteInt32(dataLen);
                mWriter.WriteBytes(data, 0, dataLen);
                return;
            }

            mPacket.CryptoDataHandler.WriteCypheredData(
                fidobj, data, dataLen,
                compression, mWriter);
        }

        void WriteCompression(short compression)
        {
            if (mPacket.CryptoDataHandler == null)
            {
                mWriter.WriteInt16(compression);
                return;
            }

            mWriter.WriteInt16(
                mPacket.CryptoDataHandler.GetCompression(compression));
        }

        /// <summary>
        /// Appends the bytes as they are, with no tag, id or length, yet still counts them as one
        /// item in the header.
        /// </summary>
        public void WriteData(byte[] fileBlob, int len)
        {
            mCount++;

            mWriter.WriteBytes(fileBlob, 0, len);
        }

        /// <summary>
        /// Directory record: Int16 tag 0, Int64 revision id and Int32 child count, then each child
        /// serialized in list order.
        /// </summary>
        public void WriteDirectory(long revId, IList children)
        {
            mCount++;

            mWriter.WriteInt16(0);
            mWriter.WriteInt64(revId);

            mWriter.WriteInt32(children.Count);

            if (children.Count == 0)
                return;

            foreach (ChildItem ci in children)
            {
                SerializedObjectManager.SerializeChildItem(ci, mWriter);
            }
        }

        /// <summary>
        /// Logs this packet's size and the time since the writer was created, and adds the size to
        /// a total shared by all writers. Storing the stream position as the packet size ends the
        /// writing state. The stream then seeks back to offset 0 to overwrite the placeholder
        /// count, and the writer cannot be used afterwards.
        /// </summary>
        public void EndWrite()
        {
            float MbSent = (float)mData.Position / 1024 / 1024;

            mMbSent += MbSent;

            log.DebugFormat("{0:f2} Mb in {1} ms. Total sent {2:f2} Mb",
                MbSent,
                (System.Environment.TickCount - mIni),
                mMbSent);

            mPacket.SetSize(mData.Position);

            mWriter.Seek(0, System.IO.SeekOrigin.Begin);
            mWriter.WriteUInt32(mCount);

            mWriter.Close();
            mWriter = null;
            mData.Close();
            mData = null;
        }

        /// <summary>
        /// Current write position while open; after EndWrite, the size recorded in the packet.
        /// </summary>
        public long GetSize()
        {
            return mData == null ? mPacket.GetSize() : mData.Position;
        }


        public bool IsEmpty()
        {
            return mCount == 0;
        }

        static float mMbSent = 0;

        DataPacket mPacket;

        System.IO.MemoryStream mData = null;
        PlasticBinaryWriter mWriter = null;

        int mIni = System.Environment.TickCount;

        uint mCount = 0;
    }

    /// <summary>
    /// This may be internal but it sits in the public namespace for python's interop
    /// </summary>
    public class ObjectInfoReader
    {
        /// <summary>
        /// Parses the packet whenever nothing has been indexed yet, then looks the id up. A missing
        /// id gives null, as does an entry that isn't a BaseObjectDataInfo. If the same id appears
        /// twice in a packet, the later item wins.
        /// </summary>
        public BaseObjectDataInfo ReadData(long objId)
        {
            if (mObjects.Count == 0)
                BuildDataList();

            return mObjects[objId] as BaseObjectDataInfo;
        }

        internal ObjectInfoReader(DataPacket packet)
        {
            mPacket = packet;
        }

        /// <summary>
        /// Reads the item count, then each tagged item, sending tag 0 to ReadDirectory and any
        /// other tag to ReadData. The finally block returns a pooled buffer to the pool, so such a
        /// packet cannot be parsed again.
        /// </summary>
        void BuildDataList()
        {
            if (mPacket == null)
                return;

            CmAssert.AssertTrue(!mPacket.IsWriting());

            System.IO.MemoryStream dataStream = null;
            PlasticBinaryReader reader = null;

            try
            {
                dataStream = new System.IO.MemoryStream(mPacket.GetBuffer());
                reader = new PlasticBinaryReader(dataStream);

                UInt32 count = reader.ReadUInt32();

                for (UInt32 i = 0; i < count; ++i)
                {
                    short type = reader.ReadInt16();

                    if (type == 0)
                        ReadDirectory(reader);
                    else
                        ReadData(reader);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                if (dataStream != null)
                {
                    dataStream.Close();
                    dataStream = null;
                }

                mPacket.ReleaseBuffer();
            }
        }

        /// <summary>
        /// Mirrors the data record DataPacketWriter writes. The segment is read as Int64 from the
        /// same eight bytes and is not kept. Payload bytes are stored as found, still in whatever
        /// compression or encryption the header names.
        /// </summary>
        void ReadData(PlasticBinaryReader reader)
        {
            ObjectDataInfo r = new ObjectDataInfo();

            long fidobj = reader.ReadInt64();
            r.CompressionType = (EnumCompressionType)reader.ReadInt16();
            long segment = reader.ReadInt64();    
            r.bLastSegment = reader.ReadBoolean();

            int len = reader.ReadInt32();

            r.Data = new byte[len];

            if (len > 0)
            {
                reader.Read(r.Data, 0, len);
            }

            mObjects[fidobj] = r;
        }

        /// <summary>
        /// Mirrors the directory record, casting each deserialized entry to ChildItem.
        /// </summary>
        void ReadDirectory(PlasticBinaryReader reader)
        {
            long revId = reader.ReadInt64();

            int count = reader.ReadInt32();

            ChildItem[] result = new ChildItem[count];

            for (int i = 0; i < count; ++i)
            {
                ChildItem ci = SerializedObjectManager.DeserializeChildItem(reader) as ChildItem;

                result[i] = ci;
            }

            DirectoryRevisionDataInfo dir = 
                new DirectoryRevisionDataInfo(result);

            mObjects[revId] = dir;
        }

        DataPacket mPacket;

        Hashtable mObjects = new Hashtable();
    }
}
