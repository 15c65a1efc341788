/*
 * Compresses byte arrays with ZLib at best speed and uncompresses them back. Compressed output is
 * marked with a four-byte header that CheckHeader and ReadHeader recognise. Compress returns a
 * plain copy without the header when compression fails or does not shrink the data, so the header
 * tells callers which they got. Uncompress takes buffers from the shared FlexibleBufferPool and
 * grows them until ZLib succeeds. A second four-byte marker, written by WriteNoCompressedHeader,
 * labels streams stored uncompressed.
 */
using System;
using System.IO;

using Codice.CM.Common.Zlib;
using Codice.CM.Common.Zlib.Types;
using Codice.LogWrapper;

namespace Codice.CM.Common.Serialization
{
    public class Compression
    {
        static readonly ILog log = LogManager.GetLogger("Serialization");

        public enum Type
        {
            Compressed = 0,
            NotCompressed = 1,
            Unknown = 2
        } ;

        public byte[] Compress(byte[] data, long dataLen)
        {
            int tickCount = Environment.TickCount;
            // The starting output size comes from Common.Compression.GetInitialCompressedLength;
            // ZLib then updates outLen to the number of bytes it actually produced.
            int outLen = Common.Compression.GetInitialCompressedLength((int)dataLen);
            byte[] outBuffer = new byte[outLen];

            try
            {
                ZLibError zlibRes = ZLib.CompressWithLevel(
                    outBuffer, ref outLen, data, (int)dataLen, ZLibCompressionLevel.Z_BEST_SPEED);

                // Output that is no shorter than the input is not kept. For example, 1000 bytes
                // that compress to 1000 or more come back as a 1000-byte raw copy, while
                // compressing to 300 returns 304 bytes: the header plus the payload.
                if (zlibRes != ZLibError.Z_OK || outLen >= dataLen)
                {
                    // if compress fails, return original data
                    byte[] aux = new byte[dataLen];
                    Buffer.BlockCopy(data, 0, aux, 0, (int)dataLen);

                    return aux;
                }

                byte[] ret = new byte[outLen + 4];

                // These are the same four bytes that CheckHeader and ReadHeader test for a
                // compressed block.
                ret[0] = 17;
                ret[1] = 16;
                ret[2] = 17;
                ret[3] = 16;

                Array.Copy(outBuffer, 0, ret, 4, outLen);

                return ret;
            }
            finally
            {
                outBuffer = null;

                // This runs on every path, including the raw-copy return, so the logged size is
                // ZLib's output length even when that output was discarded.
                log.InfoFormat(
                    "Compressed {0} bytes in {1} bytes. Time: {2} ms.",
                    dataLen, outLen, (Environment.TickCount - tickCount));
            }
        }

        public bool Uncompress(
            byte[] data, int dataLen, bool bCheckHeader, out byte[] outData, out int outLen)
        {
            // Empty input returns false, with outLen 0 and outData set to the same empty array.
            if (data.Length == 0)
            {
                outLen = 0;
                outData = data;
                return false;
            }

            int tickCount = Environment.TickCount;

            if (bCheckHeader)
            {
                // check if its compressed
                if (!CheckHeader(data))
                {
                    // Without the header the input is handed back unchanged, and outLen is set to
                    // the array length rather than to dataLen.
                    outLen = data.Length;
                    outData = data;
                    return false;
                }
            }

            // remove the header of the data to uncompress
            if (bCheckHeader)
            {
                // Shifts the payload four bytes left inside the caller's own array. The input is
                // overwritten, and only its first dataLen bytes are meaningful afterwards.
                dataLen -= 4;
                Buffer.BlockCopy(data, 4, data, 0, dataLen);
            }

            // Starts with a pooled buffer of 5242880 bytes; outLen tells ZLib how much room it
            // has.
            outData = Codice.Utils.Buffers.FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(5242880);
            outLen = outData.Length;

            try
            {
                ZLibError zlibError = ZLibError.Z_OK;

                do
                {
                    zlibError = ZLib.Uncompress(outData, ref outLen, data, dataLen);
                    // In a do-while loop, continue jumps to the condition, which is now false, so
                    // the loop ends.
                    if (zlibError == ZLibError.Z_OK)
                        continue;

                    if (zlibError != ZLibError.Z_BUF_ERROR)
                    {
                        log.ErrorFormat("Error {0} while uncompressing.", zlibError);

                        // A non-buffer error means the data cannot be decoded, so the pooled
                        // buffer goes back and the error is raised.
                        Codice.Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(outData);
                        outData = null;
                        throw new InvalidDataException(
                            string.Format("Error {0} while uncompressing.", zlibError));
                    }

                    // Z_BUF_ERROR means the output did not fit. The buffer is swapped for one of
                    // twice the length and the whole input is uncompressed again.
                    outLen = 2 * outLen;
                    Codice.Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(outData);
                    outData = Codice.Utils.Buffers.FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(outLen);

                } while (zlibError != ZLibError.Z_OK);

                // On success outData is a pooled buffer that may be longer than the result; outLen
                // holds the length ZLib reported.
                return true;
            }
            finally
            {
                log.InfoFormat(
                    "Uncompressed {0} bytes in {1} bytes. Time: {2} ms.",
                    dataLen, outLen, (Environment.TickCount - tickCount));
            }
        }

        bool CheckHeader(byte[] data)
        {
            return data[0] == 17 && data[1] == 16 && data[2] == 17 && data[3] == 16;
        }

        public Type ReadHeader(Stream s)
        {
            // Always consumes four bytes. ReadByte returns -1 at the end of the stream, so a
            // stream shorter than four bytes reports Unknown.
            int b1 = s.ReadByte();
            int b2 = s.ReadByte();
            int b3 = s.ReadByte();
            int b4 = s.ReadByte();

            // Compressed
            if (b1 == 0x11 && b2 == 0x10 && b3 == 0x11 && b4 == 0x10)
                return Type.Compressed;

            // Not compressed
            if (b1 == 0x10 && b2 == 0x12 && b3 == 0x13 && b4 == 0x12)
                return Type.NotCompressed;

            // Unknown
            return Type.Unknown;
        }

        /// <summary>
        /// Writes the marker that ReadHeader maps to Type.NotCompressed.
        /// </summary>
        public void WriteNoCompressedHeader(Stream s)
        {
            s.WriteByte(0x10);
            s.WriteByte(0x12);
            s.WriteByte(0x13);
            s.WriteByte(0x12);
        }
    }
}
