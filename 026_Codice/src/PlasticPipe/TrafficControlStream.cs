/*
 * Stream decorator that passes every call to the wrapped stream while counting bytes read and
 * written and the total time spent inside the inner Read and Write calls. Seeking, length and
 * flushing are delegated without being counted, and the getters report the running totals.
 */
using System.Diagnostics;
using System.IO;

namespace PlasticPipe
{
    public class TrafficControlStream : Stream
    {
        public TrafficControlStream(Stream inner)
        {
            mInnerStream = inner;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Stopwatch.Start resumes without resetting, so read time accumulates across calls.
            mReadStopwatch.Start();
            int read = mInnerStream.Read(buffer, offset, count);
            // Adds the bytes actually returned, which can be fewer than count and is 0 at the end
            // of the stream.
            mRead += read;
            mReadStopwatch.Stop();
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mWriteStopwatch.Start();
            // Writes of 512,000 bytes or more go out in chunks of that size, so a count of
            // 1,200,000 is written as 512,000, 512,000 and 176,000.
            int bytesRead = 512 * 1000;
            if (count < bytesRead)
            {
                mInnerStream.Write(buffer, offset, count);
                mWritten += count;
            }
            else
            {
                int start = 0;
                while (start < count)
                {
                    // Shrinks the last chunk to the bytes left, so no write reaches past offset
                    // plus count.
                    if (start + bytesRead >= count)
                        bytesRead = count - start;

                    mInnerStream.Write(buffer, start + offset, bytesRead);
                    mWritten += bytesRead;
                    start += bytesRead;
                }
            }
            mWriteStopwatch.Stop();
        }

        internal long GetWrittenBytes()
        {
            return mWritten;
        }

        internal long GetReadBytes()
        {
            return mRead;
        }

        internal long GetWriteTime()
        {
            return mWriteStopwatch.ElapsedMilliseconds;
        }

        internal long GetReadTime()
        {
            return mReadStopwatch.ElapsedMilliseconds;
        }

        public override bool CanRead
        {
            get { return mInnerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return mInnerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return mInnerStream.CanWrite; }
        }

        public override void Flush()
        {
            mInnerStream.Flush();
        }

        public override long Length
        {
            get { return mInnerStream.Length; }
        }

        public override long Position
        {
            get { return mInnerStream.Position; }
            set { mInnerStream.Position = value; }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return mInnerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            mInnerStream.SetLength(value);
        }

        Stream mInnerStream;
        long mRead = 0;
        long mWritten = 0;

        readonly Stopwatch mReadStopwatch = new Stopwatch();
        readonly Stopwatch mWriteStopwatch = new Stopwatch();
    }
}
