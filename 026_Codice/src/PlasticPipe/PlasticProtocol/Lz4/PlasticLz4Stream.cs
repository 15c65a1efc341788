/*
 * Wraps another stream so that each Write goes out as one framed chunk, LZ4-compressed when that
 * makes it no larger, and Read strips the framing again. Every chunk starts with a 1-, 2- or
 * 5-byte header: the top bit flags compression, the next two bits pick the size form, and the
 * remaining bits carry the byte count. Read decodes one chunk into a pooled buffer and hands it
 * out across as many calls as needed, returning the buffer once it is drained. Raw chunks above
 * the buffer limit are never buffered; their bytes pass straight from the target into the caller's
 * array. Two stopwatches accumulate time spent in compression and decompression.
 */
using System;
using System.IO;
using System.Diagnostics;

using Codice.Utils.Buffers;

namespace PlasticPipe.PlasticProtocol.Lz4
{
    public sealed class PlasticLz4Stream : Stream
    {
        /// <summary>
        /// Cumulative milliseconds spent inside Compress over the life of the stream, since the
        /// stopwatch is started and stopped around each call without being reset.
        /// </summary>
        internal long GetCompressTimeMsec()
        {
            return mCompressStopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Cumulative milliseconds spent inside Uncompress, accumulated the same way as the
        /// compress time.
        /// </summary>
        internal long GetUncompressTimeMsec()
        {
            return mUncompressStopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// The target carries the framed chunks and is flushed and closed when this stream is
        /// disposed; every working buffer is taken from the given pool.
        /// </summary>
        public PlasticLz4Stream(Stream target, FlexibleBufferPool lz4BufferPool)
        {
            mTarget = target;
            mBufferPool = lz4BufferPool;
        }

        /// <summary>
        /// Works through three states in order: hand out what is left of the current decoded chunk,
        /// then pass through any pending bytes of an oversized raw chunk, otherwise read the next
        /// header and chunk and call itself again. A call returns at most the remainder of one
        /// chunk, so it may return fewer bytes than count.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (mCurrentReadChunk != null &&
                mCurrentReadChunk.Read < mCurrentReadChunk.Total)
            {
                // Bounded by what is left in the chunk; for example, 1000 decoded bytes with 600
                // already read and count 4096 gives 400.
                int cntRead = Math.Min(count, mCurrentReadChunk.Total - mCurrentReadChunk.Read);

                Buffer.BlockCopy(
                    mCurrentReadChunk.Buffer,
                    mCurrentReadChunk.Read,
                    buffer, offset, cntRead);

                mCurrentReadChunk.Read += cntRead;

                if (mCurrentReadChunk.Read == mCurrentReadChunk.Total)
                {
                    // The buffer goes back as soon as the chunk is drained, and the field is
                    // cleared so FreeBuffers cannot return it a second time.
                    mBufferPool.ReturnBuffer(mCurrentReadChunk.Buffer);
                    mCurrentReadChunk.Buffer = null;
                }

                return cntRead;
            }

            // The request is capped at the bytes the oversized chunk still has, so the next
            // chunk's header is never copied out as data.
            if (mPendingUncompressedBytes > 0)
            {
                int cntRead = mTarget.Read(
                    buffer, offset, Math.Min(count, mPendingUncompressedBytes));

                // A zero-byte read while bytes were requested means the target ended in the middle
                // of a chunk.
                if (cntRead == 0 && count > 0)
                    throw new IOException("Can't continue reading. The socket was closed");

                mPendingUncompressedBytes -= cntRead;
                return cntRead;
            }

            // Sized for the longest header; the first byte alone determines how many more bytes
            // follow.
            byte[] headerBuffer = new byte[5];

            SafeRead(headerBuffer, 0, 1, mTarget);
            bool bCompressed;
            SizeType compressedSizeType;
            FromHeader(headerBuffer, out bCompressed, out compressedSizeType);

            // Tiny needs no further bytes, Small needs one and Int needs four, all stored after
            // the first byte.
            if (compressedSizeType == SizeType.Small)
            {
                SafeRead(headerBuffer, 1, 1, mTarget);
            }
            else if (compressedSizeType == SizeType.Int)
            {
                SafeRead(headerBuffer, 1, 4, mTarget);
            }

            int chunkSize = SizeFromHeader(compressedSizeType, headerBuffer);

            // Rejects a zero size, a negative Int size, and the 0 that SizeFromHeader returns for
            // the unused size form.
            if (chunkSize <= 0)
            {
                throw new Exception("LZ4 error calculating size from header");
            }

            // For example, a 6 MB raw chunk is streamed through the pending-bytes path, while a 6
            // MB compressed chunk is rejected because it could not be decoded into the fixed-size
            // output buffer.
            if (chunkSize > MAX_CHUNK_BUFFER_SIZE)
            {
                if (bCompressed)
                {
                    throw new Exception(
                        "LZ4 compressed chunk size " + chunkSize +
                        " exceeds the maximum of " + MAX_CHUNK_BUFFER_SIZE + " bytes");
                }

                mPendingUncompressedBytes = chunkSize;
                // The recursive call now takes the pending-bytes branch.
                return Read(buffer, offset, count);
            }

            // The new chunk replaces the drained one, whose buffer has already been returned and
            // cleared.
            mCurrentReadChunk = ReadChunk(
                chunkSize, bCompressed, mTarget, mBufferPool, mUncompressStopwatch);

            // The recursive call now takes the first branch and copies from the fresh chunk.
            return Read(buffer, offset, count);
        }

        /// <summary>
        /// Each call produces exactly one chunk on the target, so chunk boundaries follow the
        /// caller's write sizes.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes above the reader's chunk buffer size are sent raw so the reader streams them.
            if (count > MAX_CHUNK_BUFFER_SIZE)
            {
                WriteToStream(mTarget, CreateHeader(false, count), buffer, offset, count, mBufferPool);
                return;
            }

            // Compress is limited to the length of the buffer the pool actually hands back.
            byte[] compressedBuffer = mBufferPool.TakeBuffer(
                count,
                TIMEOUT_MS_TAKE_BUFFER);

            try
            {
                mCompressStopwatch.Start();

                int outputSize = Compress(buffer, compressedBuffer, offset, count, compressedBuffer.Length);

                mCompressStopwatch.Stop();

                // LZ4 returns zero or less on failure; output larger than the input is also
                // rejected so a chunk is never sent bigger than its raw form.
                if (outputSize <= 0 || outputSize > count)
                {
                    //cannot compress within compressedBuffer.Length bytes
                    //we should try again with an extended compressed
                    //buffer, which would be a waste of time

                    //just send the uncompressed data
                    byte[] header = CreateHeader(false, count);
                    WriteToStream(mTarget, header, buffer, offset, count, mBufferPool);
                    return;
                }

                // The header records only the compressed length; the reader decodes into a
                // MAX_CHUNK_BUFFER_SIZE buffer, which is large enough because bigger writes were
                // sent raw.
                byte[] compressedHeader = CreateHeader(true, outputSize);

                WriteToStream(mTarget, compressedHeader, compressedBuffer, 0, outputSize, mBufferPool);
            }
            finally
            {
                // Runs on every path, including the early return for uncompressible data.
                mBufferPool.ReturnBuffer(compressedBuffer);
            }
        }

        /// <summary>
        /// The target is flushed and closed only on an explicit dispose, but a partly read chunk's
        /// buffer is returned to the pool in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                if (mTarget == null)
                    return;

                mTarget.Flush();
                mTarget.Close();
            }
            finally
            {
                FreeBuffers();
                base.Dispose(disposing);
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Write has already passed each whole chunk to the target, so nothing is held back at this
        /// level.
        /// </summary>
        public override void Flush()
        {
            mTarget.Flush();
        }

        /// <summary>
        /// The stream is a forward-only pipe, so length, position and seeking are unsupported.
        /// </summary>
        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the chunk body in full; a raw chunk keeps the input buffer as its data, while a
        /// compressed one is decoded into a second pooled buffer of MAX_CHUNK_BUFFER_SIZE bytes.
        /// Exactly one of the two buffers ends up owned by the returned chunk.
        /// </summary>
        static CurrentReadChunk ReadChunk(
            int size,
            bool bCompressed,
            Stream target,
            FlexibleBufferPool bufferPool,
            Stopwatch stopWatch)
        {
            var readChunk = new CurrentReadChunk();
            readChunk.Read = 0;

            byte[] buffer = bufferPool.TakeBuffer(
                size,
                TIMEOUT_MS_TAKE_BUFFER);

            byte[] dstBuffer = null;
            try
            {
                SafeRead(buffer, 0, size, target);

                if (!bCompressed)
                {
                    readChunk.Buffer = buffer;
                    readChunk.Total = size;

                    // Clearing the local keeps the finally block from returning the buffer that
                    // the chunk now holds.
                    buffer = null;
                    return readChunk;
                }

                stopWatch.Start();

                dstBuffer = bufferPool.TakeBuffer(
                    MAX_CHUNK_BUFFER_SIZE,
                    TIMEOUT_MS_TAKE_BUFFER);

                int uncompressSize = 0;
                uncompressSize = 
                    Uncompress(buffer, dstBuffer, 0, size, dstBuffer.Length);

                stopWatch.Stop();

                // A non-positive result means LZ4 could not decode the data within the output
                // buffer.
                if (uncompressSize <= 0)
                    throw new Exception("Error in lz4 uncompress." +
                        " Can't uncompress before the buffer is not big enough." +
                        " Uncompressed size = " + uncompressSize);

                readChunk.Buffer = dstBuffer;
                readChunk.Total = uncompressSize;
                return readChunk;
            }
            catch (Exception)
            {
                // On failure the output buffer goes back as well; on success the chunk owns it and
                // only the input buffer is returned.
                bufferPool.ReturnBuffer(dstBuffer);
                throw;
            }
            finally
            {
                bufferPool.ReturnBuffer(buffer);
            }
        }

        /// <summary>
        /// Loops until exactly size bytes have arrived, because a single Stream.Read may return
        /// fewer than it was asked for.
        /// </summary>
        static void SafeRead(byte[] buffer, int offset, int size, Stream st)
        {
            int reads = 0;
            while (reads < size)
            {
                int cntRead = st.Read(buffer, offset + reads, size - reads);

                //we need to check this in order to avoid an infinite loop
                //reading from a dead socket
                if (cntRead == 0)
                    throw new IOException("Can't continue reading. The socket was closed");

                reads += cntRead;
            }
        }

        /// <summary>
        /// Pins both arrays so the native LZ4 call can use raw pointers; returns the compressed
        /// length, or zero or less if it would not fit in outputSize.
        /// </summary>
        static unsafe Int32 Compress(byte[] input, byte[] output, int inputOffset, Int32 inputSize, Int32 outputSize)
        {
            fixed (byte* pInput = &input[inputOffset], pOutput = &output[0])
            {
                return Lz4Api.LZ4_compress(pInput, pOutput, inputSize, outputSize);
            }
        }

        /// <summary>
        /// Same pinning as Compress; returns the decoded length, or zero or less on failure.
        /// </summary>
        static unsafe Int32 Uncompress(byte[] input, byte[] output, int inputOffset, Int32 inputSize, Int32 outputSize)
        {
            fixed (byte* pInput = &input[inputOffset], pOutput = &output[0])
            {
                return Lz4Api.LZ4_uncompress(pInput, pOutput, inputSize, outputSize);
            }
        }

        /// <summary>
        /// Bit 7 is the compressed flag and bits 6-5 are the size form; for example 0xA3 gives
        /// compressed and (0x23 &gt;&gt; 5) = 1, Small.
        /// </summary>
        static void FromHeader(byte[] header, out bool bCompressed, out SizeType sizeType)
        {
            byte firstByte = header[0];

            bCompressed = (firstByte & 0x80) == 0x80;
            sizeType = (SizeType)(((firstByte & 0x7F) >> 5));
        }

        /// <summary>
        /// Tiny holds 0-31 in the low 5 bits, Small holds up to 8191 in 13 bits, and Int holds a
        /// big-endian 32-bit value; for example 0xA3 0x10 gives (0x03 &lt;&lt; 8) + 0x10 = 784.
        /// </summary>
        static Int32 SizeFromHeader(SizeType sizeType, byte[] header)
        {
            if (sizeType == SizeType.Tiny)
                return header[0] & 0x1F;

            if (sizeType == SizeType.Small)
            {
                Int32 firstByte = header[0];
                Int32 secondByte = header[1];

                return ((firstByte & 0x1F) << 8) + secondByte;
            }

            if (sizeType == SizeType.Int)
            {
                Int32 shift1 = header[1] << 24;
                Int32 shift2 = header[2] << 16;
                Int32 shift3 = header[3] << 8;
                Int32 shift4 = header[4];

                return shift1 + shift2 + shift3 + shift4;
            }

            return 0;
        }

        /// <summary>
        /// Picks the shortest form that fits; for example, compressed size 784 yields 0x80 + 32 + 3
        /// = 0xA3 followed by 0x10, and a raw 5 MB chunk yields 0x40 followed by 0x00 0x50 0x00
        /// 0x00.
        /// </summary>
        static byte[] CreateHeader(bool bCompressed, int size)
        {
            byte[] header;

            if (size < 32)
            {
                header = new byte[1];
                if (bCompressed)
                    header[0] = 0x80;

                // A size below 32 fits in the 5 low bits below the flag.
                header[0] += (byte)size;

                return header;
            }

            if (size < 8 * 1024)
            {
                header = new byte[2];
                if (bCompressed)
                    header[0] = 0x80;

                header[0] += 32;
                // A size below 8192 leaves at most 31 in size >> 8, so it also fits in the 5 low
                // bits.
                header[0] += (byte)(size >> 8);

                header[1] = (byte)(size & 0xFF);
                return header;
            }

            header = new byte[5];
            if (bCompressed)
                header[0] = 0x80;

            header[0] += 64;

            header[1] = (byte)((size & 0xFF000000) >> 24);
            header[2] = (byte)((size & 0x00FF0000) >> 16);
            header[3] = (byte)((size & 0x0000FF00) >> 8);
            header[4] = (byte)(size & 0xFF);

            return header;
        }

        static void WriteToStream(
            Stream target,
            byte[] header,
            byte[] buffer,
            int bufferOffset,
            int bufferCount,
            FlexibleBufferPool bufferPool)
        {
            //This copies the whole buffer in order to avoid a separate
            //write of the few header bytes: header and data are sent
            //together in a single write
            byte[] both = bufferPool.TakeBuffer(
                header.Length + bufferCount,
                TIMEOUT_MS_TAKE_BUFFER);

            try
            {
                Buffer.BlockCopy(
                    header,
                    0,
                    both,
                    0,
                    header.Length);

                Buffer.BlockCopy(
                    buffer,
                    bufferOffset,
                    both,
                    header.Length,
                    bufferCount);

                target.Write(both, 0, header.Length + bufferCount);
            }
            finally
            {
                // The combined buffer is returned even when the target write throws.
                bufferPool.ReturnBuffer(both);
            }
        }

        /// <summary>
        /// Returns the buffer of a partly consumed chunk; the null checks cover never having read
        /// and having already drained the chunk.
        /// </summary>
        void FreeBuffers()
        {
            if (mCurrentReadChunk == null)
                return;

            if (mCurrentReadChunk.Buffer == null)
                return;

            mBufferPool.ReturnBuffer(mCurrentReadChunk.Buffer);
            mCurrentReadChunk.Buffer = null;
        }

        Stopwatch mCompressStopwatch = new Stopwatch();
        Stopwatch mUncompressStopwatch = new Stopwatch();

        const int MB = 1048576;
        /// <summary>
        /// Both the largest chunk Read will buffer and the size of the decompression output buffer;
        /// Write sends anything larger raw, which keeps the two sides consistent.
        /// </summary>
        const int MAX_CHUNK_BUFFER_SIZE = 5 * MB;
        /// <summary>
        /// Passed to every TakeBuffer call in this class.
        /// </summary>
        const int TIMEOUT_MS_TAKE_BUFFER = 100;

        /// <summary>
        /// Values match bits 6-5 of the first header byte; the value 3 has no member and decodes to
        /// size 0.
        /// </summary>
        enum SizeType
        {
            Tiny = 0,
            Small = 1,
            Int = 2
        }

        /// <summary>
        /// Read is the offset of the next byte to hand out and Total the number of valid bytes;
        /// Buffer is null once it has been returned to the pool.
        /// </summary>
        class CurrentReadChunk
        {
            internal int Total;
            internal byte[] Buffer;
            internal int Read;
        }

        CurrentReadChunk mCurrentReadChunk;

        /// <summary>
        /// Bytes of an oversized raw chunk that are still to be passed through from the target.
        /// </summary>
        int mPendingUncompressedBytes;

        Stream mTarget;

        FlexibleBufferPool mBufferPool;
    }
}
