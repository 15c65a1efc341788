/*
 * Presents a stack of streams as one Stream, forwarding every read, write, seek and property to
 * the most recently stacked layer. Layers are pushed with Stack and popped with Unstack, and the
 * top layer is cached in mTop until the list changes. Stack refuses to place a layer over a
 * PlasticBufferedStream and asserts that no buffered stream sits below the top. Static helpers
 * reach the stack behind a PlasticBinaryReader or PlasticBinaryWriter to find a layer, or to read
 * and write beneath the buffered one.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Serialization;

namespace PlasticPipe
{
    public class StreamStack : Stream
    {
        public override int Read(byte[] buffer, int offset, int count)
        {
            return Top().Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Top().Write(buffer, offset, count);
        }

        public override bool CanRead { get { return Top().CanRead; } }
        public override bool CanSeek { get { return Top().CanSeek; } }
        public override bool CanWrite { get { return Top().CanWrite; } }

        public override void Flush()
        {
            Top().Flush();
        }

        public override long Length { get { return Top().Length; } }

        /// <summary>
        /// Closes only the top layer, then this wrapper. Whether lower layers close depends on what
        /// the top layer does when closed.
        /// </summary>
        public override void Close()
        {
            Top().Close();
            base.Close();
        }

        public override long Position
        {
            get
            {
                return Top().Position;
            }
            set
            {
                Top().Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return Top().Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            Top().SetLength(value);
        }

        /// <summary>
        /// Prepares for TLS: a PlasticBufferedStream on top is dropped from the list without being
        /// closed, and the cached top is cleared. The returned SslStream wraps the new top with
        /// leaveInnerStreamOpen set. It is not stacked here, so the caller decides where it goes.
        /// </summary>
        public System.Net.Security.SslStream CreateSslStream()
        {
            lock (this)
            {
                if (Top() != null)
                {
                    if (Top() is PlasticBufferedStream)
                        mStreams.RemoveAt(mStreams.Count - 1);
                }

                AssertBufferedOnlyOnTop(mStreams);

                mTop = null;

                return new System.Net.Security.SslStream(Top(), true);
            }
        }

        /// <summary>
        /// Checks every layer except the last. With three layers, indexes 1 and 0 are checked, and
        /// any buffered stream found there throws.
        /// </summary>
        static void AssertBufferedOnlyOnTop(List<Stream> streams)
        {
            for (int i = streams.Count - 2; i >= 0; --i)
            {
                Stream st = streams[i];

                if (st is PlasticBufferedStream || st is BufferedStream)
                    throw new System.Exception("Internal error for Plastic coders: can't have more than one BufferedStream");
            }
        }

        /// <summary>
        /// Nesting a StreamStack is refused, as is placing a layer over a PlasticBufferedStream,
        /// which has to stay on top.
        /// </summary>
        public void Stack(Stream st)
        {
            if (st is StreamStack)
                throw new System.Exception("Can't stack a StreamStack");

            lock (this)
            {
                if (Top() != null)
                {
                    if (Top() is PlasticBufferedStream)
                        throw new System.Exception("Internal error for Plastic coders: do not add any Stream on top of a BufferedStream");

                    AssertBufferedOnlyOnTop(mStreams);
                }

                mStreams.Add(st);

                mTop = st;
            }
        }

        /// <summary>
        /// Returns null when the stack is empty. Clearing mTop makes Top pick the new last layer on
        /// its next call.
        /// </summary>
        public Stream Unstack()
        {
            Stream ret;
            int iTop;

            lock (this)
            {
                if (mStreams.Count == 0) return null;

                iTop = mStreams.Count - 1;

                ret = mStreams[iTop];

                mStreams.RemoveAt(iTop);

                mTop = null;
            }

            return ret;
        }

        /// <summary>
        /// Returns null with nothing stacked, so the forwarding members then throw
        /// NullReferenceException.
        /// </summary>
        public Stream Top()
        {
            lock (this)
            {
                if (mTop == null)
                {
                    if (mStreams.Count == 0) return null;
                    mTop = mStreams[mStreams.Count - 1];
                }

                return mTop;
            }
        }

        /// <summary>
        /// Matches the exact type, searching from the bottom layer up. Unlike GetStream&lt;T&gt;,
        /// subclasses don't match.
        /// </summary>
        public object GetStream(System.Type t)
        {
            lock (this)
            {
                foreach (Stream st in mStreams)
                {
                    if (st.GetType() == t)
                        return st;
                }

                return null;
            }
        }

        public static bool ContainsSslStream(PlasticBinaryReader reader)
        {
            if (!(reader.GetInnerStream() is StreamStack))
                return false;

            StreamStack innerStream = (StreamStack)reader.GetInnerStream();

            lock (innerStream)
            {
                foreach (Stream stream in innerStream.mStreams)
                {
                    if (stream is System.Net.Security.SslStream)
                        return true;
                }

                return false;
            }
        }

        public static T GetStream<T>(PlasticBinaryReader reader) where T : Stream
        {
            if (!(reader.GetInnerStream() is StreamStack))
                return null;

            StreamStack innerStream = (StreamStack)reader.GetInnerStream();

            lock (innerStream)
            {
                foreach (Stream stream in innerStream.mStreams)
                {
                    if (stream is T)
                        return stream as T;
                }

                return null;
            }
        }

        /// <summary>
        /// When the top layer is buffered, returns a new writer over the layer just below it, so
        /// bytes written through it bypass the buffer; otherwise returns the given writer. Prev
        /// needs at least two layers.
        /// </summary>
        public static PlasticBinaryWriter GetNonBufferedWriter(PlasticBinaryWriter writer)
        {
            if (!(writer.GetInnerStream() is StreamStack))
                return writer;

            StreamStack innerStream = 
                writer.GetInnerStream() as StreamStack;

            lock (innerStream)
            {
                if (innerStream.Top() is PlasticBufferedStream)
                    return new PlasticBinaryWriter(innerStream.Prev());

                return writer;
            }
        }

        /// <summary>
        /// Has an effect only when the top layer is a PlasticBufferedStream.
        /// </summary>
        public static void StopReadBuffering(PlasticBinaryReader reader)
        {
            if (!(reader.GetInnerStream() is StreamStack))
                return;

            StreamStack innerStream = reader.GetInnerStream() as StreamStack;
            lock (innerStream)
            {
                if (innerStream.Top() is PlasticBufferedStream)
                {
                    (innerStream.Top() as PlasticBufferedStream).StopBuffering();
                }
            }
        }

        public static void StartReadBuffering(PlasticBinaryReader reader)
        {
            if (!(reader.GetInnerStream() is StreamStack))
                return;

            StreamStack innerStream = reader.GetInnerStream() as StreamStack;
            lock (innerStream)
            {
                if (innerStream.Top() is PlasticBufferedStream)
                {
                    (innerStream.Top() as PlasticBufferedStream).StartBuffering();
                }
            }
        }

        public static Stream GetNonBufferedStream(StreamStack st)
        {
            lock (st)
            {
                if (st.Top() is PlasticBufferedStream)
                    return st.Prev();

                return st;
            }
        }

        Stream Prev()
        {
            lock (this)
            {
                return mStreams[mStreams.Count - 2];
            }
        }

        /// <summary>
        /// Cached last element of mStreams; null means Top must recompute it.
        /// </summary>
        Stream mTop;

        /// <summary>
        /// Bottom layer first, top layer last.
        /// </summary>
        List<Stream> mStreams = new List<Stream>();
    }
}
