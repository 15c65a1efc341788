using System;
using System.IO;
using System.Text;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// Reads the fields that PlasticBinaryWriter writes, in the same layout as BinaryReader, and
    /// counts the bytes it takes from the stream.
    /// </summary>
    public class PlasticBinaryReader : BinaryReader
    {
        public PlasticBinaryReader(Stream input)
            : this(input, new UTF8Encoding())
        {
        }

        public PlasticBinaryReader(Stream input, Encoding encoding)
            : base(new CountedStream(input), encoding)
        {
            mStream = input;
        }

        public Stream GetInnerStream()
        {
            return mStream;
        }

        public int GetReadBytes()
        {
            return (int)((CountedStream)BaseStream).ReadBytes;
        }

        /// <summary>
        /// Reads until count bytes are taken or the stream ends: the readers of packets take a
        /// whole block in one call, which a network stream hands over in parts.
        /// </summary>
        public override int Read(byte[] buffer, int index, int count)
        {
            int read = 0;
            int last;
            while (read < count && (last = base.Read(buffer, index + read, count - read)) > 0)
                read += last;

            return read;
        }

        /// <summary>
        /// The next byte without taking it; -1 at the end of the stream.
        /// </summary>
        public int PeekByte()
        {
            return ((CountedStream)BaseStream).Peek();
        }

        /// <summary>
        /// Makes the given byte the next one read. A reply whose first byte was already read as
        /// its code gives that byte back this way.
        /// </summary>
        public void AddPeekByte(byte value)
        {
            ((CountedStream)BaseStream).PushBack(value);
        }

        /// <summary>
        /// Raised when the stream ends before a value is complete.
        /// </summary>
        public class EofException : EndOfStreamException
        {
            public EofException(string message)
                : base(message)
            {
            }
        }

        readonly Stream mStream;
    }
}
