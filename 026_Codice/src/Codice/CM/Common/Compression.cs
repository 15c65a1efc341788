/*
 * Compresses buffers with zlib at best-speed level and uncompresses them again.
 * TryCompressUsingBufferPool calls IsCompressionNeeded, GetInitialCompressedLength and
 * TryCompressWithZlib in that order. On success it swaps dataBuffer and dataLength through ref for
 * whichever pooled buffer fits the compressed size, and returns the other buffer to the pool, so
 * dataBuffer must have come from that pool. On failure both ref arguments are left untouched.
 */
using System;

using Codice.CM.Common.Zlib.Types;
using Codice.Utils.Buffers;
using Codice.CM.Common.Zlib;

namespace Codice.CM.Common
{
    public static class Compression
    {
        public static bool TryCompressUsingBufferPool(
            EnumCompressionType compressionType,
            ref byte[] dataBuffer,
            ref int dataLength,
            FlexibleBufferPool bufferPool)
        {
            if (!IsCompressionNeeded(compressionType, dataLength))
                return false;

            // Room for zlib's worst case of about 0.1% growth plus 12 bytes; 1000 input bytes ask
            // the pool for about 1013.
            int length = GetInitialCompressedLength(dataLength);

            byte[] compressedDataBuffer = bufferPool.TakeBuffer(length, 0);

            try
            {
                if (!TryCompressWithZlib(
                    dataBuffer, dataLength, compressedDataBuffer, ref length))
                {
                    // The scratch buffer goes back to the pool and the caller keeps its original
                    // data.
                    bufferPool.ReturnBuffer(compressedDataBuffer);
                    return false;
                }

                dataLength = length;

                int bufferSizeForCompressedLength =
                    bufferPool.CalculateBufferSizeForSize(length);

                // When the pool would hand out a buffer of exactly this size for the compressed
                // length, the scratch buffer is kept and the original goes back.
                if (compressedDataBuffer.Length == bufferSizeForCompressedLength)
                {
                    bufferPool.ReturnBuffer(dataBuffer);
                    dataBuffer = compressedDataBuffer;
                    return true;
                }

                // Otherwise the original buffer may already be the right size; the compressed
                // bytes are copied into it in place.
                if (dataBuffer.Length == bufferSizeForCompressedLength)
                {
                    Buffer.BlockCopy(compressedDataBuffer, 0, dataBuffer, 0, length);
                    bufferPool.ReturnBuffer(compressedDataBuffer);
                    return true;
                }

                // Neither buffer fits, so a right-sized buffer is taken and both others end up
                // back in the pool.
                bufferPool.ReturnBuffer(dataBuffer);

                dataBuffer = bufferPool.TakeBuffer(length, 0);
                Buffer.BlockCopy(compressedDataBuffer, 0, dataBuffer, 0, length);
                bufferPool.ReturnBuffer(compressedDataBuffer);
                return true;
            }
            catch
            {
                // Gives the scratch buffer back before rethrowing, so an exception from zlib or
                // the pool doesn't lose it.
                bufferPool.ReturnBuffer(compressedDataBuffer);
                throw;
            }
        }

        public static bool IsCompressionNeeded(EnumCompressionType compressionType, int dataLength)
        {
            if (compressionType == EnumCompressionType.None)
                return false;

            // Inputs under 256 bytes are never compressed, and only the ZLib type returns true.
            if (dataLength < THRESHOLD_SIZE)
                return false;

            return compressionType == EnumCompressionType.ZLib;
        }

        public static int GetInitialCompressedLength(int dataLength)
        {
            return (int)Math.Ceiling((dataLength * 1.001f)) + 12;
        }

        public static bool TryCompressWithZlib(
            byte[] data,
            int dataLength,
            byte[] compressedData,
            ref int dstLen)
        {
            if (dataLength < THRESHOLD_SIZE)
                return false;

            ZLibError error = ZLib.CompressWithLevel(
                compressedData, ref dstLen, data, dataLength, ZLibCompressionLevel.Z_BEST_SPEED);

            // Z_BUF_ERROR passes here only so the next check can report it, like a result no
            // smaller than the input, as no gain.
            if ((error != ZLibError.Z_OK) && (error != ZLibError.Z_BUF_ERROR))
                return false;

            if ((dstLen >= dataLength) || (error == ZLibError.Z_BUF_ERROR))
            {
                // nothing gained from compression
                return false;
            }

            return true;
        }

        public static int Uncompress(
            EnumCompressionType compression,
            byte[] input,
            int inputLen,
            byte[] output)
        {
            /*
             * Those two lines are a Windows + .NET runtime trick. It looks
             * that creating a byte[](0) somehow initializes a TLS structure
             * for the first time, causing the calling function to fail badly.
             * Avoiding taking that path here by returning earlier.
             */

            if ((input.Length == 0) || (inputLen == 0))
                return 0;

            // Nothing is written to output for None, and 0 is returned, as for any type other than
            // ZLib.
            if (compression == EnumCompressionType.None)
                return 0;

            if (compression == EnumCompressionType.ZLib)
            {
                // The whole output array is the capacity; zlib lowers dstLen to the bytes written,
                // which becomes the result.
                int dstLen = output.Length;

                ZLibError error = ZLib.Uncompress(output, ref dstLen, input, inputLen);

                if (error != ZLibError.Z_OK)
                {
                    // Any status but Z_OK, including an output too small, throws with the status
                    // name as the message.
                    throw new System.Exception(error.ToString());
                }

                return dstLen;
            }

            return 0;
        }

        private const int THRESHOLD_SIZE = 256;
    }
}
