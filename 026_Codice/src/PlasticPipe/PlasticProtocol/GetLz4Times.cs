/*
 * Reads LZ4 compression and decompression times from the PlasticLz4Stream layer, if there is one,
 * under a PlasticBinaryWriter. Each method takes the writer's inner stream as a StreamStack, looks
 * up the LZ4 layer by type, and returns 0 when the writer is not over a StreamStack or when no LZ4
 * layer has been stacked.
 */
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Lz4;

namespace PlasticPipe.PlasticProtocol
{
    public static class GetLz4Times
    {
        /// <summary>
        /// Fills both times from a single lookup; both are 0 when the connection has no LZ4 layer.
        /// </summary>
        internal static void FromWriter(
            PlasticBinaryWriter writer,
            out long compressMsec,
            out long uncompressMsec)
        {
            StreamStack stream = writer.GetInnerStream() as StreamStack;

            PlasticLz4Stream lz4Stream = null;

            // The layer is found by type wherever it sits in the stack; a null result means no LZ4
            // layer.
            if (stream != null)
                lz4Stream = (PlasticLz4Stream)stream.GetStream(typeof(PlasticLz4Stream));

            if (lz4Stream == null)
            {
                compressMsec = 0;
                uncompressMsec = 0;
                return;
            }

            compressMsec = lz4Stream.GetCompressTimeMsec();
            uncompressMsec = lz4Stream.GetUncompressTimeMsec();
        }

        /// <summary>
        /// The same lookup as FromWriter, returning only the compression time, or 0 without an LZ4
        /// layer.
        /// </summary>
        public static long FromWriterCompressMsec(PlasticBinaryWriter writer)
        {
            StreamStack stream = writer.GetInnerStream() as StreamStack;

            PlasticLz4Stream lz4Stream = null;

            if (stream != null)
                lz4Stream = (PlasticLz4Stream)stream.GetStream(typeof(PlasticLz4Stream));

            if (lz4Stream == null)
            {
                return 0;
            }

            return lz4Stream.GetCompressTimeMsec();
        }

        /// <summary>
        /// The same lookup, returning only the decompression time.
        /// </summary>
        public static long FromWriterUncompressMsec(PlasticBinaryWriter writer)
        {
            StreamStack stream = writer.GetInnerStream() as StreamStack;

            PlasticLz4Stream lz4Stream = null;

            if (stream != null)
                lz4Stream = (PlasticLz4Stream)stream.GetStream(typeof(PlasticLz4Stream));

            if (lz4Stream == null)
            {
                return 0;
            }

            return lz4Stream.GetUncompressTimeMsec();
        }
    }
}
