using System;
using System.IO;
using System.Text;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// Writes the fields of the network messages and of the local data files, in the same layout
    /// as BinaryWriter, and counts the bytes it writes. PlasticBinaryReader reads them back.
    /// </summary>
    public class PlasticBinaryWriter : BinaryWriter
    {
        public PlasticBinaryWriter(Stream output)
            : this(output, new UTF8Encoding())
        {
        }

        public PlasticBinaryWriter(Stream output, Encoding encoding)
            : base(new CountedStream(output), encoding)
        {
            mStream = output;
        }

        public Stream GetInnerStream()
        {
            return mStream;
        }

        public int GetWrittenBytes()
        {
            return (int)((CountedStream)OutStream).WrittenBytes;
        }

        /// <summary>
        /// Flushes and closes the writer and the stream under it.
        /// </summary>
        public void CloseFile()
        {
            Close();
        }

        public void WriteBool(bool value)
        {
            Write(value);
        }

        public void WriteByte(byte value)
        {
            Write(value);
        }

        public void WriteInt16(short value)
        {
            Write(value);
        }

        public void WriteUInt16(ushort value)
        {
            Write(value);
        }

        public void WriteInt32(int value)
        {
            Write(value);
        }

        public void WriteUInt32(uint value)
        {
            Write(value);
        }

        public void WriteInt64(long value)
        {
            Write(value);
        }

        public void WriteUInt64(ulong value)
        {
            Write(value);
        }

        public void WriteString(string value)
        {
            Write(value);
        }

        public void WriteBytes(byte[] buffer)
        {
            Write(buffer);
        }

        public void WriteBytes(byte[] buffer, int index, int count)
        {
            Write(buffer, index, count);
        }

        readonly Stream mStream;
    }
}
