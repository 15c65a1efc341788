/*
 * Implements a growable in-memory Stream whose backing byte array is borrowed from a
 * FlexibleBufferPool, with an int length and position kept inside that array. When a write or
 * SetLength needs more room, ExtendBuffer takes a larger array from the pool, copies the old
 * content across and gives the old array back when the stream owns it. Dispose returns the current
 * array to the pool unless GetInternalBuffer was last called with false, in which case the caller
 * keeps it. After disposal mBuffer is null, so CanRead, CanSeek and CanWrite report false and the
 * members that check it throw ObjectDisposedException.
 */
using System;
using System.IO;

namespace Codice.Utils.Buffers
{
    public class BufferPoolMemoryStream : Stream
    {
        /// <summary>
        /// A zero or negative initialSize falls back to 16 bytes. The pool may round the request
        /// up, so the array can be longer than asked, but the logical length always starts at 0.
        /// </summary>
        public BufferPoolMemoryStream(FlexibleBufferPool bufferPool, int initialSize)
        {
            if (initialSize <= 0)
                initialSize = DEFAULT_INITIAL_SIZE;

            mBufferPool = bufferPool;
            mBuffer = mBufferPool.TakeBufferUsingConfiguredWaitTime(initialSize);
        }

        public override bool CanRead { get { return mBuffer != null; } }
        public override bool CanSeek { get { return mBuffer != null; } }
        public override bool CanWrite { get { return mBuffer != null; } }

        public override long Length
        {
            get
            {
                if (mBuffer == null)
                    throw BuildClosedStreamError();
                return mLength;
            }
        }

        public override long Position
        {
            get
            {
                // Unlike the setter, the getter does not check for a closed stream; after Dispose
                // it returns 0 because Dispose resets the position.
                return mPosition;
            }

            set
            {
                if (value < 0)
                    throw BuilNeedNotNegativeError("value");
                if (mBuffer == null)
                    throw BuildClosedStreamError();
                // The position may be set beyond the current length; a later Write or WriteByte
                // zero-fills the gap between the old length and the position.
                if (value >= Int32.MaxValue)
                    throw BuildPositionTooBigError(value, "value");

                mPosition = (int)value;
            }
        }

        public override void Flush()
        {
            // It's a pool memory stream so there is nothing to flush
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw BuilNeedNotNegativeError("offset");
            if (count < 0)
                throw BuilNeedNotNegativeError("count");
            if (buffer.Length - offset < count)
                throw BuildInvalidBufferOffsetLengthError();

            // Bytes left from the position to the logical end, capped at count. For example, with
            // length 10, position 4 and count 100, this gives 6. If the position was moved past
            // the end, the value is negative and the method returns 0.
            int numBytesAvailable = mLength - mPosition;
            if (numBytesAvailable > count)
                numBytesAvailable = count;

            if (numBytesAvailable <= 0)
                return 0;

            // Copies of 32 bytes or fewer use the byte loop in CustomCopy, and longer ones use
            // Buffer.BlockCopy.
            if (numBytesAvailable <= 32)
                CustomCopy(mBuffer, mPosition, buffer, offset, numBytesAvailable);
            else Buffer.BlockCopy(mBuffer, mPosition, buffer, offset, numBytesAvailable);

            mPosition += numBytesAvailable;

            return numBytesAvailable;
        }

        public override int ReadByte()
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();

            // Returns -1 at or past the logical end, even when the array still has bytes beyond
            // mLength.
            if (mPosition >= mLength)
                return -1;

            return mBuffer[mPosition++];
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();
            if (offset > Int32.MaxValue)
                throw BuildPositionTooBigError(offset, "offset");

            switch (origin)
            {
                case SeekOrigin.Begin:
                    if (offset < 0)
                        throw BuildIoSeekBeforeBeginError();
                    mPosition = (int)offset;
                    break;
                case SeekOrigin.Current:
                    // The addition is unchecked, so an overflow wraps to a negative int and is
                    // rejected by the next check. For example, a position of Int32.MaxValue - 1
                    // plus an offset of 5 wraps negative and throws IOException.
                    int tempPosition = unchecked(mPosition + (int)offset);
                    if (tempPosition < 0)
                        throw BuildIoSeekBeforeBeginError();
                    mPosition = tempPosition;
                    break;
                case SeekOrigin.End:
                    // Offsets are taken relative to the logical length, not the array length.
                    // Seeking past the end moves only the position; Length is unchanged until a
                    // write.
                    tempPosition = unchecked(mLength + (int)offset);
                    if (tempPosition < 0)
                        throw BuildIoSeekBeforeBeginError();
                    mPosition = tempPosition;
                    break;

                default:
                    throw new ArgumentException("Invalid seek origin.", "origin");
            }

            return mPosition;
        }

        public override void SetLength(long value)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();

            if (value < 0 || value > Int32.MaxValue)
            {
                throw new ArgumentOutOfRangeException(
                    "value",
                    "BufferedMemoryStream length must be non-negative and less than 2^31 - 1");
            }

            int valueInt32 = (int)value;

            // Growing beyond the array capacity reallocates through ExtendBuffer, which at least
            // doubles the capacity.
            if (value > mBuffer.Length)
                ExtendBuffer(valueInt32);

            // When the logical length grows, the newly exposed bytes are cleared because the array
            // past mLength may still hold old data, for example bytes left from before an earlier
            // shrink.
            if (valueInt32 > mLength)
                Array.Clear(mBuffer, mLength, valueInt32 - mLength);

            // Shrinking clamps the position to the new end so that it does not point past the
            // content.
            if (mPosition > valueInt32)
                mPosition = valueInt32;

            mLength = valueInt32;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw BuilNeedNotNegativeError("offset");
            if (count < 0)
                throw BuilNeedNotNegativeError("count");
            if (buffer.Length - offset < count)
                throw BuildInvalidBufferOffsetLengthError();

            // A negative sum means the int addition overflowed, which would put the stream past
            // 2^31 - 1 bytes.
            int newPosition = mPosition + count;
            if (newPosition < 0)
                throw BuildStreamTooLongError();

            if (newPosition > mLength)
            {
                if (newPosition > mBuffer.Length)
                    ExtendBuffer(newPosition);

                // After a seek past the end, the gap between the old length and the write position
                // is cleared. For example, with length 4, position 10 and a 3-byte write, bytes 4
                // to 9 are zeroed and the length becomes 13.
                if (mLength < mPosition)
                    Array.Clear(mBuffer, mLength, mPosition - mLength);

                mLength = newPosition;
            }

            if (count <= 32)
                CustomCopy(buffer, offset, mBuffer, mPosition, count);
            else Buffer.BlockCopy(buffer, offset, mBuffer, mPosition, count);

            mPosition = newPosition;
        }

        public override void WriteByte(byte value)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();

            // Fast path: overwriting inside the existing content needs no growth and no change of
            // length.
            if (mPosition < mLength)
            {
                mBuffer[mPosition++] = value;
                return;
            }

            int newPosition = mPosition + 1;
            if (newPosition < 0)
                throw BuildStreamTooLongError();

            if (newPosition > mBuffer.Length)
                ExtendBuffer(newPosition);

            if (mLength < mPosition)
                Array.Clear(mBuffer, mLength, mPosition - mLength);

            mLength = newPosition;

            mBuffer[mPosition++] = value;
        }

        /// <summary>
        /// Returns the live array, which can be longer than Length; only the first Length bytes are
        /// content. Passing false keeps Dispose from pooling this array, but a later ExtendBuffer
        /// swaps in a new array and sets the flag back to true, so the array handed out here stops
        /// being the stream's array after growth.
        /// </summary>
        public byte[] GetInternalBuffer(bool bReleaseBufferOnClose)
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();

            mbReleaseBuffer = bReleaseBufferOnClose;

            return mBuffer;
        }

        public byte[] GetContentCopy()
        {
            if (mBuffer == null)
                throw BuildClosedStreamError();

            // The copy is sized exactly to the logical length, unlike the internal array.
            byte[] content = new byte[mLength];
            Buffer.BlockCopy(mBuffer, 0, content, 0, mLength);

            return content;
        }

        /// <summary>
        /// A second call returns early because mBuffer is already null, but the finally block still
        /// runs base.Dispose each time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (mBuffer == null)
                    return;

                // If the byte array must not be returned it must follow the standard dispose pattern and must be GCed later
                if (mbReleaseBuffer)
                    mBufferPool.ReturnBuffer(mBuffer);

                // Clearing the array reference marks the stream as closed for every member that
                // tests mBuffer.
                mBuffer = null;
                mLength = 0;
                mPosition = 0;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Requests at least double the current capacity: a 16-byte array that needs 17 bytes asks
        /// the pool for 32. The whole old array is copied, not just mLength bytes. If the copy
        /// throws, the new array goes back to the pool and the stream keeps its old array.
        /// </summary>
        void ExtendBuffer(int newMinSize)
        {
            newMinSize = Math.Max(newMinSize, mBuffer.Length * 2);

            byte[] newBuffer = mBufferPool.TakeBufferUsingConfiguredWaitTime(newMinSize);
            try
            {
                Buffer.BlockCopy(mBuffer, 0, newBuffer, 0, mBuffer.Length);

                if (mbReleaseBuffer)
                    mBufferPool.ReturnBuffer(mBuffer);

                // The new array always comes from the pool, so the stream owns it and returns it
                // on Dispose, whatever GetInternalBuffer set before.
                mbReleaseBuffer = true;

                mBuffer = newBuffer;
            }
            catch
            {
                mBufferPool.ReturnBuffer(newBuffer);
                throw;
            }
        }

        /// <summary>
        /// Copies from the last index down to the first; a count of 0 copies nothing.
        /// </summary>
        static void CustomCopy(byte[] srcBuffer, int srcOffset, byte[] dstBuffer, int dstOffset, int count)
        {
            while (--count >= 0)
                dstBuffer[dstOffset + count] = srcBuffer[srcOffset + count];
        }

        static Exception BuilNeedNotNegativeError(string paramName)
        {
            throw new ArgumentException("Non-negative number required.", paramName);
        }

        static ArgumentException BuildPositionTooBigError(long position, string paramName)
        {
            return new ArgumentException(
                string.Format("Position ({0}) must be less than 2^31 - 1.", position),
                paramName);
        }

        static ArgumentException BuildInvalidBufferOffsetLengthError()
        {
            return new ArgumentException(
                "Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.");
        }

        static IOException BuildIoSeekBeforeBeginError()
        {
            return new IOException("An attempt was made to move the position before the beginning of the stream.");
        }

        static IOException BuildStreamTooLongError()
        {
            return new IOException("Stream was too long");
        }

        static Exception BuildClosedStreamError()
        {
            // The single-string ObjectDisposedException constructor treats the text as the object
            // name.
            return new ObjectDisposedException("Cannot access a closed stream");
        }

        const int DEFAULT_INITIAL_SIZE = 16;

        byte[] mBuffer;
        FlexibleBufferPool mBufferPool;
        /// <summary>
        /// True while the stream owns its array and must give it back to the pool.
        /// </summary>
        bool mbReleaseBuffer = true;
        /// <summary>
        /// Logical content length; it is always at most mBuffer.Length.
        /// </summary>
        int mLength = 0;
        /// <summary>
        /// Can exceed mLength after Seek or a Position set.
        /// </summary>
        int mPosition = 0;
    }
}
