/*
 * Wraps a stream with one byte buffer that holds pending writes (mWritePos bytes) or read-ahead
 * (mReadPos up to mReadLen). A read flushes pending writes before refilling, and a plain write
 * discards or seeks back over unread read-ahead first. The buffer may come from a
 * FlexibleBufferPool, can be released and taken again between uses, and goes back to the pool on
 * Dispose, which also flushes and closes the wrapped stream. Internal typed writers store
 * primitives straight into the buffer through pointers, and a fill helper keeps reading until a
 * required byte count is present.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Codice.Utils.Buffers;
using Codice.CM.Common.Serialization;

namespace PlasticPipe
{
    // This class implements a stream wrapper.
    // The idea is to have this class close the stream once it is disposed.
    // The methods are not thread safe.
    // ---------------------------------------------------------------------

    [ComVisibleAttribute(true)] /* Needed for fast transfer */
    public sealed class PlasticBufferedStream : Stream
    {
        /// <summary>
        /// The pool may hand out an array longer than bufferSize. Only the first bufferSize bytes
        /// are ever used, and the constructor rejects a shorter array.
        /// </summary>
        public static PlasticBufferedStream WithBufferPool(
            Stream stream, FlexibleBufferPool pool, int bufferSize)
        {
            byte[] buffer = pool.TakeBuffer(bufferSize, 100);

            return new PlasticBufferedStream(
                stream, buffer, bufferSize, pool);
        }

        /// <summary>
        /// Without a pool, Dispose and EnsureBufferReleased never hand the array back anywhere.
        /// </summary>
        public static PlasticBufferedStream CreateForTesting(Stream stream, int bufferSize)
        {
            return new PlasticBufferedStream(
                stream, new byte[bufferSize], bufferSize, null);
        }

        PlasticBufferedStream(
            Stream stream, byte[] buffer, int bufferSize, FlexibleBufferPool pool)
        {
            // Checks run in order: non-null stream, positive size, an array at least that long,
            // then a minimum of 8 bytes. The minimum lets the 8-byte typed writes fit at position
            // 0 after a flush.
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "ArgumentOutOfRange_MustBePositive", "bufferSize");

            if (bufferSize > buffer.Length)
                throw new ArgumentException("The buffer is smaller than the bufferSize",
                    "buffer");

            if (bufferSize < 8)
            {
                throw new ArgumentOutOfRangeException(
                    "bufferSize", bufferSize,
                    "The buffer size cannot be < than 8 bytes");
            }

            mBuffer = buffer;
            mBufferSize = bufferSize;
            mUnderlyingStream = stream;
            mBufferPool = pool;

            // A stream that can neither read nor write is treated as already closed.
            if (!mUnderlyingStream.CanRead && !mUnderlyingStream.CanWrite)
                throw new IOException("Stream is closed");
        }

        /// <summary>
        /// Only Read honours this flag. Once the buffered bytes are used up, further reads go
        /// straight to the wrapped stream instead of refilling, while ReadByte and ReadBool still
        /// refill.
        /// </summary>
        public void StopBuffering()
        {
            mBufferingStopped = true;
        }

        public void StartBuffering()
        {
            mBufferingStopped = false;
        }

        public bool IsBufferingStopped()
        {
            return mBufferingStopped;
        }

        public int GetBufferedBytesLeftToRead()
        {
            return mReadLen - mReadPos;
        }

        public void EnsureBufferAllocated()
        {
            // A stream without a pool keeps its array for its whole life, so this only acts on a
            // pooled stream whose buffer was released.
            if (mBufferPool == null || mBuffer != null)
                return; 

            mBuffer = mBufferPool.TakeBuffer(mBufferSize, 100);
        }

        public void EnsureBufferReleased()
        {
            // no size check to make sure we onlyuse the maximum in the pool:
            // if stream happen to use a buffer of a different size, let it
            // be added to the pool so it can be taken later on from there
            // instead of being re-created out of nowhere

            if (mBufferPool == null || mBuffer == null)
                return; 

            // Nothing is flushed and the positions are left as they are. Until
            // EnsureBufferAllocated runs again, every buffered read or write throws because the
            // buffer is null.
            mBufferPool.ReturnBuffer(mBuffer);
            mBuffer = null;
        }

        public override void Write(byte[] array, int offset, int count)
        {
            if (array == null)
                throw new ArgumentNullException("array", "ArgumentNull_Buffer");

            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "ArgumentOutOfRange_NeedNonNegNum");

            if (count < 0)
                throw new ArgumentOutOfRangeException("count", "ArgumentOutOfRange_NeedNonNegNum");

            if (array.Length - offset < count)
                throw new ArgumentException("Argument_InvalidOffLen");

            EnsureNotClosed();
            // A released buffer makes this throw before any byte is accepted.
            EnsureCanWriteOnBuffer(mBuffer);

            // The first buffered write after reading drops fully consumed read-ahead, or seeks the
            // wrapped stream back over unread bytes, so new data lands at the logical position.
            if (mWritePos == 0)
                ClearReadBufferBeforeWrite();

            // Try to fill the buffer

            int totalUserBytes =
                checked(mWritePos + count);

            // if totalUserBytes < mBufferSize, we know that it cannot overflow
            // or be too big. Just let the code do the normal job.
            // If totalUserBytes >= mBufferSize, we only enter this block when
            // it is guaranteed that (totalUserBytes + mBufferSize) is small enough.
            bool fitsIn2BuffersSize =
                checked(totalUserBytes + count < mBufferSize + mBufferSize);

            // The buffered path is taken only when mWritePos + 2*count < 2*bufferSize, which
            // guarantees that what is left after one flush fits in the buffer. With an 8192-byte
            // buffer, mWritePos 6000 and count 4000, the sum is 14000 < 16384. So 2192 bytes fill
            // the buffer, 8192 are written out, and the remaining 1808 are copied in.
            if (fitsIn2BuffersSize)
            {
                WriteToBuffer(array, ref offset, ref count);

                // we're done if buffer wasn't filled
                if (mWritePos < mBufferSize)
                    return;

                // otherwise, dump buffer, write rest of data
                this.mUnderlyingStream.Write(mBuffer, 0, mWritePos);
                // The full buffer is written out without flushing the wrapped stream.
                this.mWritePos = 0;
                WriteToBuffer(array, ref offset, ref count);
            }
            else
            {
                // Data cannot fit in Buffered Stream
                if (mWritePos > 0)
                {
                    // When pending bytes and new data together are small enough, both are copied
                    // into one temporary array so the wrapped stream gets a single write. With an
                    // 8192-byte buffer, mWritePos 5000 and count 6000, 17000 is not under 16384.
                    // But 11000 meets the shadow limits, so one 11000-byte write is made.
                    if (UseShadowBuffer(
                        totalUserBytes, mBufferSize, MAX_SHADOW_BUFFER_SIZE))
                    {
                        byte[] shadowBuffer = new byte[totalUserBytes];

                        Buffer.BlockCopy(src: mBuffer, srcOffset: 0,
                            dst: shadowBuffer, dstOffset: 0, count: mWritePos);

                        Buffer.BlockCopy(src: array, srcOffset: offset,
                            dst: shadowBuffer, dstOffset: mWritePos, count: count);

                        mUnderlyingStream.Write(shadowBuffer, 0, totalUserBytes);
                        mWritePos = 0;
                        return;
                    }

                    // Write out write buffer
                    this.mUnderlyingStream.Write(mBuffer, 0, mWritePos);
                    this.mWritePos = 0;
                }

                // Reached with no pending bytes, or after they went out on their own. The caller's
                // data then goes straight through without being copied.
                this.mUnderlyingStream.Write(array, offset, count);
            }
        }

        /// <summary>
        /// Serves what it can from the read-ahead. If that falls short, it resets the buffer and
        /// flushes pending writes. Requests of at least bufferSize, or any request while buffering
        /// is stopped, then read straight into the caller's array; otherwise one underlying Read
        /// refills the buffer and the rest is copied from it. Only one underlying read is made, so
        /// the result can be shorter than count: with 100 bytes buffered and count 500, it copies
        /// 100, refills, and adds up to 400.
        /// </summary>
        public override int Read([In, Out] byte[] array, int offset, int count)
        {
            if (array == null)
                throw new ArgumentNullException("array", "ArgumentNull_Buffer");

            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "ArgumentOutOfRange_NeedNonNegNum");

            if (count < 0)
                throw new ArgumentOutOfRangeException("count", "ArgumentOutOfRange_NeedNonNegNum");

            if (array.Length - offset < count)
                throw new ArgumentException("Argument_InvalidOffLen");

            EnsureNotClosed();
            EnsureCanRead();
            EnsureCanReadFromBuffer(mBuffer);

            Int32 bytesCount = ReadFromBuffer(array, offset, count);

            if (bytesCount == count) 
                return bytesCount;

            Int32 alreadySatisfied = bytesCount;

            if (bytesCount > 0)
            {
                count -= bytesCount;
                offset += bytesCount;
            }

            // The read-ahead is exhausted here, so the positions are reset before any refill.
            this.mReadPos = this.mReadLen = 0;

            if (this.mWritePos > 0)
                this.FlushWrite();

            if (count >= this.mBufferSize)
                return this.mUnderlyingStream.Read(array, offset, count) + alreadySatisfied;

            if (mBufferingStopped)
                return mUnderlyingStream.Read(array, offset, count) + alreadySatisfied;

            // A single Read may return fewer bytes than asked for, or 0 at end of stream. In that
            // case only alreadySatisfied is returned.
            this.mReadLen = this.mUnderlyingStream.Read(mBuffer, 0, mBufferSize);

            bytesCount = ReadFromBuffer(array, offset, count);
            return bytesCount + alreadySatisfied;
        }

        public override int ReadByte()
        {
            EnsureNotClosed();
            EnsureCanRead();
            EnsureCanReadFromBuffer(mBuffer);

            // A refill happens only when the read-ahead is used up, and pending writes are flushed
            // first.
            if (this.mReadPos == this.mReadLen)
            {
                if (this.mWritePos > 0)
                    this.FlushWrite();

                this.mReadLen = this.mUnderlyingStream.Read(mBuffer, 0, mBufferSize);
                this.mReadPos = 0;
            }
            // Still equal after a refill means the wrapped stream returned 0 bytes.
            if (this.mReadPos == this.mReadLen)
                return -1;

            return this.mBuffer[this.mReadPos++];
        }

        /// <summary>
        /// Flushes unless the test flag is set, and closes the wrapped stream even if the flush
        /// throws. The outer finally always returns a pooled buffer and nulls both fields, so later
        /// calls fail with "Stream is closed". A second Dispose neither flushes nor returns the
        /// buffer again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                try
                {
                    if (disposing && mUnderlyingStream != null)
                    {
                        try
                        {
                            if (!DontFlushInDisposeForTesting)
                                Flush();
                        }
                        finally
                        {
                            mUnderlyingStream.Close();
                        }
                    }
                }
                finally
                {
                    if (mBuffer != null && mBufferPool != null)
                    {
                        mBufferPool.ReturnBuffer(mBuffer);
                    }

                    this.mUnderlyingStream = null;
                    this.mBuffer = null;

                    base.Dispose(disposing);
                }
            } 
        }

        /// <summary>
        /// Handles three cases. Pending writes are written out and the wrapped stream flushed.
        /// Unread read-ahead on a seekable stream is undone by seeking back. Otherwise the wrapped
        /// stream is flushed only if it can write or is another buffered wrapper, and all positions
        /// reset.
        /// </summary>
        public override void Flush()
        {
            EnsureNotClosed();

            if (this.mWritePos > 0)
            {
                this.FlushWrite();
                return;
            }
            if (this.mReadPos < this.mReadLen)
            {
                // Unread bytes cannot be given back to a non-seekable stream, so they stay
                // buffered for later reads.
                if (!this.mUnderlyingStream.CanSeek) return;
                this.FlushRead();

                if (this.mUnderlyingStream.CanWrite ||
                    this.mUnderlyingStream is PlasticBufferedStream)
                {
                    this.mUnderlyingStream.Flush();
                }
                return;
            }

            if (this.mUnderlyingStream.CanWrite ||
                this.mUnderlyingStream is PlasticBufferedStream)
            {
                this.mUnderlyingStream.Flush();
            }
            this.mReadPos = this.mReadLen = this.mWritePos = 0;
        }

        /// <summary>
        /// Drops pending writes and read-ahead without touching the wrapped stream, so pending
        /// bytes are never written.
        /// </summary>
        public void DiscardBufferedContent()
        {
            this.mReadPos = this.mReadLen = this.mWritePos = 0;
        }

        // Moves the underlying stream back over the unread buffered bytes
        // and discards the read buffer.
        void FlushRead()
        {
            // The offset is negative. For example, mReadLen 100 and mReadPos 30 move back 70
            // bytes, leaving the wrapped stream at the next byte the caller would read.
            if (this.mReadPos - this.mReadLen != 0)
                this.mUnderlyingStream.Seek(this.mReadPos - this.mReadLen, SeekOrigin.Current);

            this.mReadPos = 0;
            this.mReadLen = 0;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.__Error.WriteNotSupported")]
        void ClearReadBufferBeforeWrite()
        {
            // Fully consumed read-ahead needs no seek and is simply reset.
            if (this.mReadPos == this.mReadLen)
            {
                this.mReadPos = this.mReadLen = 0;
                return;
            }
            // Unread bytes can only be undone by seeking. Writing without that would place data
            // after bytes the caller never read.
            if (!this.mUnderlyingStream.CanSeek)
                throw new NotSupportedException("NotSupported_CannotWriteToBufferedStreamIfReadBufferCannotBeFlushed");

            this.FlushRead();
        }

        void FlushWrite()
        {
            if (this.mWritePos > 0)
                this.mUnderlyingStream.Write(mBuffer, 0, mWritePos);

            this.mWritePos = 0;
            // The wrapped stream is flushed even when nothing was pending.
            this.mUnderlyingStream.Flush();
        }

        Int32 ReadFromBuffer(byte[] array, int offset, int count)
        {
            // Copies min(unread bytes, count) and advances mReadPos. It returns 0 on an empty
            // read-ahead, which callers take as the signal to refill.
            int localBytes = mReadLen - mReadPos;

            if (localBytes == 0)
                return 0;

            if (localBytes > count)
                localBytes = count;

            Buffer.BlockCopy(this.mBuffer, this.mReadPos, array, offset, localBytes);
            this.mReadPos += localBytes;

            return localBytes;
        }

        void WriteToBuffer(byte[] array, ref int offset, ref int count)
        {
            // Copies as much as fits and advances offset and count by reference, so the caller
            // sees what is left. With bufferSize 8192, mWritePos 8000 and count 500, 192 bytes are
            // copied and count becomes 308.
            int localBytesWritten = Math.Min(
                mBufferSize - mWritePos, count);

            // A full buffer or a zero count copies nothing.
            if (localBytesWritten <= 0)
                return;

            Buffer.BlockCopy(
                array, offset,
                mBuffer, mWritePos,
                localBytesWritten);

            mWritePos += localBytesWritten;
            count -= localBytesWritten;
            offset += localBytesWritten;
        }

        public override void WriteByte(byte value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // The writable check and read-ahead cleanup run only for the first byte going into an
            // empty write buffer.
            if (this.mWritePos == 0)
            {
                EnsureCanWrite();
                ClearReadBufferBeforeWrite();
            }

            // Flushes while one slot is still free, so this path never fills the last byte. With
            // an 8-byte buffer, a write at position 7 first flushes and then stores at position 0.
            if (this.mWritePos >= this.mBufferSize - 1) 
                FlushWrite();

            this.mBuffer[this.mWritePos++] = value;
        }

        internal unsafe void WriteInt32(Int32 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // The value is stored in the machine's byte order through a pointer. Flushing when 4
            // or fewer bytes remain guarantees the slot fits, since the buffer holds at least 8.
            if (this.mWritePos >= this.mBufferSize - 4)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((Int32*)apdInner) = value;

            this.mWritePos += 4;
        }

        internal void WriteBool(bool value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // True is stored as 1 and false as 0, flushing while one slot is still free, as
            // WriteByte does.
            if (this.mWritePos >= this.mBufferSize - 1)
                FlushWrite();

            this.mBuffer[this.mWritePos++] = (byte)(value ? 1 : 0);
        }

        internal bool ReadBool()
        {
            EnsureNotClosed();
            EnsureCanReadFromBuffer(mBuffer);

            // Pending writes go out before reading. An empty buffer is then refilled with at least
            // one byte, and a closed end raises EofException rather than returning a value.
            if (this.mWritePos > 0)
                this.FlushWrite();

            int i = this.mReadLen - this.mReadPos;

            if (i == 0)
                this.FillBufferForFastDeserialization(1);

            // Only a stored 1 reads as true; any other byte value is false.
            return this.mBuffer[this.mReadPos++] == 1;
        }

        internal unsafe void WriteInt16(Int16 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // Same pattern as WriteInt32 with a 2-byte slot, flushing when 2 or fewer bytes
            // remain.
            if (this.mWritePos >= this.mBufferSize - 2)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((Int16*)apdInner) = value;

            this.mWritePos += 2;
        }

        internal unsafe void WriteUInt16(UInt16 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            if (this.mWritePos >= this.mBufferSize - 2)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((UInt16*)apdInner) = value;

            this.mWritePos += 2;
        }

        internal unsafe void WriteUInt32(UInt32 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            if (this.mWritePos >= this.mBufferSize - 4)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((UInt32*)apdInner) = value;

            this.mWritePos += 4;
        }

        internal unsafe void WriteInt64(Int64 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // After a flush the value goes to position 0, which is why the constructor demands a
            // buffer of at least 8 bytes.
            if (this.mWritePos >= this.mBufferSize - 8)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((Int64*)apdInner) = value;

            this.mWritePos += 8;
        }

        internal unsafe void WriteUInt64(UInt64 value)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            if (this.mWritePos >= this.mBufferSize - 8)
                FlushWrite();

            fixed (byte* apdInner = &mBuffer[this.mWritePos])
                *((UInt64*)apdInner) = value;

            this.mWritePos += 8;
        }

        internal void WriteString(System.Text.Encoding encoding, string s, int len)
        {
            EnsureNotClosed();
            EnsureCanWriteOnBuffer(mBuffer);

            // len must be the encoded byte count of s. The buffer is flushed when len or fewer
            // bytes remain: mWritePos 8000 and len 192 in an 8192-byte buffer flushes first. A len
            // larger than the buffer cannot fit even after the flush, and GetBytes throws.
            if (this.mWritePos >= this.mBufferSize - len)
                FlushWrite();

            encoding.GetBytes(s, 0, s.Length, mBuffer, mWritePos);
            // mWritePos advances by len, not by what GetBytes returns, so the two must agree.
            this.mWritePos += len;
        }

        // This method is introduced to handle the case
        // when the last chars in the data can not match the expected number of
        // bytes to copy. For example, for string, even if we don't know how many
        // chars, we assume there is a null terminating char. But the string may be
        // at the end of the buffer. So firstly, we need to check this. If the result > 0,
        // we will copy the remaining chars before fill the buffer.
        // This approach has risk. The reason why we don't use stringbuilder to copy char 
        // by char from the buffer is performance. If use stringbuilder, it is 
        // 5-7 times more slower than this approach.
        byte[] FillRemainingBytesAtEdge(Int32 required)
        {
            byte[] temp = new byte[required];

            Int32 lengthAtEndOfBuffer = mReadLen - mReadPos;

            Int32 j;
            // Leftover bytes at the end of the buffer are taken first, so the refill only needs
            // the remainder. With required 8 and 3 left, it copies 3, refills at least 5 bytes,
            // and copies 5 more starting at position 0.
            for (j = 0; j < lengthAtEndOfBuffer; j++)
                temp[j] = mBuffer[mReadPos++];

            FillBufferForFastDeserialization(required - lengthAtEndOfBuffer);

            for (j = lengthAtEndOfBuffer; j < required; j++)
                temp[j] = mBuffer[mReadPos++];

            return temp;
        }

        void FillBufferForFastDeserialization(Int32 required)
        {
            // Set data start position and current length to 0
            // Because when we come into this method, buffer is empty
            mReadPos = 0;
            mReadLen = 0;

            // Maybe the transfer data is small, we should read till we collect enough target data
            while (true)
            {
                // Keeps reading into the free tail until at least required bytes are present,
                // since one Read may deliver less. A 0-byte read raises EofException through
                // ThrowEndOfFile.
                Int32 bytesCount = mUnderlyingStream.Read(mBuffer, mReadLen, mBufferSize - mReadLen);

                if (bytesCount == 0)
                    ThrowEndOfFile();

                mReadLen = mReadLen + bytesCount;

                if (mReadLen >= required)
                    break;
            }
        }

        public override bool CanRead
        {
            // After Dispose the wrapped stream is null, so these properties report false instead
            // of throwing.
            get { return mUnderlyingStream != null && mUnderlyingStream.CanRead; }
        }

        public override bool CanWrite
        {
            get { return mUnderlyingStream != null && mUnderlyingStream.CanWrite; }
        }

        public override bool CanSeek
        {
            get { return mUnderlyingStream != null && mUnderlyingStream.CanSeek; }
        }

        public override long Length
        {
            get
            {
                EnsureNotClosed();

                // Pending writes go out first so the reported length includes them.
                if (this.mWritePos > 0)
                    this.FlushWrite();

                return this.mUnderlyingStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                EnsureNotClosed();
                EnsureCanSeek();

                // The logical position is the wrapped stream's position minus unread read-ahead
                // plus pending writes. With the wrapped stream at 1000, mReadLen 100 and mReadPos
                // 40, it is 940.
                return this.mUnderlyingStream.Position + (this.mReadPos - this.mReadLen + this.mWritePos);
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", "ArgumentOutOfRange_NeedNonNegNum");

                EnsureNotClosed();
                EnsureCanSeek();

                // Pending writes are flushed and the read-ahead discarded before the absolute
                // seek, so no buffered byte refers to the old position.
                if (this.mWritePos > 0)
                    this.FlushWrite();

                this.mReadPos = 0;
                this.mReadLen = 0;

                this.mUnderlyingStream.Seek(value, SeekOrigin.Begin);
            }
        }

        // -----------------------------------------
        //       Not supported stream operations
        // -----------------------------------------

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Pending writes are flushed and the read-ahead is discarded before seeking, the same
            // as the Position setter.
            EnsureNotClosed();
            EnsureCanSeek();

            if (this.mWritePos > 0)
                this.FlushWrite();

            // A Current offset is relative to the logical position, so unread read-ahead is
            // subtracted. Offset 10 with mReadPos 40 and mReadLen 100 seeks -50 on the wrapped
            // stream.
            if (origin == SeekOrigin.Current)
                offset += this.mReadPos - this.mReadLen;

            this.mReadPos = 0;
            this.mReadLen = 0;

            return this.mUnderlyingStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        // -----------------------------------------
        //        Small functions for checkings
        // ----------------------------------------

        void EnsureNotClosed()
        {
            // mUnderlyingStream becomes null only in Dispose, and that null is what marks the
            // stream closed.
            if (mUnderlyingStream == null)
                throw new IOException("Stream is closed");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "System.IO.__Error.WriteNotSupported")]
        void EnsureCanSeek()
        {
            if (!this.mUnderlyingStream.CanSeek)
                throw new IOException("Stream can't seek");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.__Error.ReadNotSupported")]
        void EnsureCanRead()
        {
            if (!this.mUnderlyingStream.CanRead)
                throw new IOException("Read not supported");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.__Error.WriteNotSupported")]
        void EnsureCanWrite()
        {
            if (!this.mUnderlyingStream.CanWrite)
                throw new IOException("Write not supported");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.__Error.ReadNotSupported")]
        void EnsureCanReadFromBuffer(byte[] buffer)
        {
            // The buffer is null after EnsureBufferReleased or Dispose. Buffered reads and writes
            // fail here until the buffer is allocated again.
            if (buffer == null)
                throw new IOException("Read not supported. Buffer not available");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.__Error.ReadNotSupported")]
        void EnsureCanWriteOnBuffer(byte[] buffer)
        {
            if (buffer == null)
                throw new IOException("Write not supported. Buffer not available");
        }

        void ThrowEndOfFile()
        {
            // End of data on a StreamStack whose GetStream finds a NetworkStream layer is reported
            // as the remote host closing the socket. Anything else is reported as a plain end of
            // file.
            if (mUnderlyingStream is StreamStack)
            {
                StreamStack stackStream = mUnderlyingStream as StreamStack;
                if (stackStream.GetStream(typeof(System.Net.Sockets.NetworkStream)) != null)
                {
                    throw new PlasticBinaryReader.EofException(
                        "The remote host closed the socket");
                }
            }

            throw new PlasticBinaryReader.EofException("End of file");
        }

        /// <returns>
        ///     True if the required length is small enough to be used as
        ///     shadow buffer. Otherwise, false.
        /// </returns>
        static bool UseShadowBuffer(
            Int32 totalUserBytes, Int32 bufferSize, Int32 maxShadowBufferSize)
        {
            // All three conditions must hold. With a 50000-byte buffer the last one fails (100000
            // > 81920), so that stream never makes a shadow copy.
            return
                totalUserBytes <= bufferSize + bufferSize &&        // special case for nested buffer streams that could applied for recursively
                totalUserBytes <= maxShadowBufferSize &&            // not exceeds the limit
                !(bufferSize + bufferSize > maxShadowBufferSize);   // overflow detection
        }

        /// <summary>
        /// This field is static, so setting it changes Dispose for every instance in the process.
        /// </summary>
        public static bool DontFlushInDisposeForTesting = false;

        /// <summary>
        /// Upper limit in bytes for the temporary merged array built in Write.
        /// </summary>
        const int MAX_SHADOW_BUFFER_SIZE = 81920;

        Stream mUnderlyingStream;
        /// <summary>
        /// Null after EnsureBufferReleased or Dispose. It may be longer than mBufferSize when it
        /// came from the pool.
        /// </summary>
        byte[] mBuffer;

        /// <summary>
        /// The usable buffer length, fixed at construction and at least 8.
        /// </summary>
        readonly int mBufferSize;
        /// <summary>
        /// Read-ahead spans mReadPos up to mReadLen; equal values mean nothing is left to read.
        /// </summary>
        int mReadPos;
        int mReadLen;
        /// <summary>
        /// Count of bytes placed in the buffer but not yet sent to the wrapped stream.
        /// </summary>
        int mWritePos;
        readonly FlexibleBufferPool mBufferPool;
        bool mBufferingStopped = false;
    }
}
