/*
 * Wraps a stream, counting the bytes that pass in each direction, and supports lookahead. Peek
 * reads a byte from the inner stream into the push-back queue, and every read drains that queue
 * before touching the inner stream. ReadBytes counts only bytes taken from the inner stream, so a
 * byte peeked and then read counts once, and a byte given with PushBack is not counted. Seek and
 * setting Position drop the queued bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// Passes everything on to the stream it wraps, counting the bytes read from it and written
    /// to it. Bytes given back with PushBack are read again before the wrapped stream's own.
    /// </summary>
    internal class CountedStream : Stream
    {
        internal CountedStream(Stream inner)
        {
            mInner = inner;
        }

        internal long ReadBytes { get { return mReadBytes; } }
        internal long WrittenBytes { get { return mWrittenBytes; } }

        internal void PushBack(byte value)
        {
            mPushedBack.Enqueue(value);
        }

        /// <summary>
        /// The next byte, left to be read again; -1 at the end of the stream.
        /// </summary>
        internal int Peek()
        {
            // The queued byte stays in place, so repeated peeks return the same byte.
            if (mPushedBack.Count > 0)
                return mPushedBack.Peek();

            int value = mInner.ReadByte();

            if (value == -1)
                return -1;

            // Counted when it leaves the inner stream, not when it is later taken from the queue.
            mReadBytes++;
            mPushedBack.Enqueue((byte)value);
            return value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int fromPushedBack = 0;

            // Queued bytes come out first, in the order they were queued.
            while (mPushedBack.Count > 0 && fromPushedBack < count)
                buffer[offset + fromPushedBack++] = mPushedBack.Dequeue();

            if (fromPushedBack == count)
                return count;

            // Bytes given back already make a result; the wrapped stream is not waited on.
            if (fromPushedBack > 0)
                return fromPushedBack;

            int read = mInner.Read(buffer, offset, count);
            mReadBytes += read;
            return read;
        }

        public override int ReadByte()
        {
            if (mPushedBack.Count > 0)
                return mPushedBack.Dequeue();

            int value = mInner.ReadByte();

            if (value != -1)
                mReadBytes++;

            return value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mInner.Write(buffer, offset, count);
            // Counts the requested count, as the inner Write either takes all of it or throws.
            mWrittenBytes += count;
        }

        public override void WriteByte(byte value)
        {
            mInner.WriteByte(value);
            mWrittenBytes++;
        }

        public override void Flush()
        {
            mInner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Queued bytes belong to the old position, so they are dropped before moving.
            mPushedBack.Clear();
            return mInner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            mInner.SetLength(value);
        }

        public override bool CanRead { get { return mInner.CanRead; } }
        public override bool CanSeek { get { return mInner.CanSeek; } }
        public override bool CanWrite { get { return mInner.CanWrite; } }
        public override long Length { get { return mInner.Length; } }

        public override long Position
        {
            // Queued bytes are treated as not yet read. After a peek at 10, the inner stream is at
            // 11 and 10 is reported; a byte given with PushBack at 5 makes it report 4.
            get { return mInner.Position - mPushedBack.Count; }
            set
            {
                mPushedBack.Clear();
                mInner.Position = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the wrapper also disposes the inner stream.
            if (disposing)
                mInner.Dispose();

            base.Dispose(disposing);
        }

        readonly Stream mInner;
        readonly Queue<byte> mPushedBack = new Queue<byte>();
        long mReadBytes;
        long mWrittenBytes;
    }
}
