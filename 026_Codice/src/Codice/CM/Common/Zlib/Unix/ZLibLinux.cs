/*
 * Binds zlib's version, compress, compress2 and uncompress calls to the shared library libz.so.1
 * through P/Invoke and exposes them as IZLibCompression. Each wrapper copies the caller's length
 * into a local and passes it by reference, so zlib can replace the dest capacity with the number
 * of bytes actually produced; the value is then copied back. Only Uncompress switches to a
 * long-length binding in 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;

using Codice.CM.Common.Zlib.Types;

namespace Codice.CM.Common.Zlib.Unix
{
    public class ZLibLinux : IZLibCompression
    {
        public string ZlibVersion()
        {
            return zlibVersion();
        }

        public ZLibError Compress(byte[] dest, ref int destLength, byte[] source, int sourceLength)
        {
            int iDest = destLength;
            ZLibError ret = compress(dest, ref iDest, source, sourceLength);
            destLength = iDest;
            return ret;
        }

        public ZLibError Compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level)
        {
            int iDest = destLength;
            ZLibError ret = compress2(dest, ref iDest, source, sourceLength, level);
            destLength = iDest;
            return ret;
        }

        public ZLibError Uncompress(byte[] dest, ref int destLen, byte[] source, int sourceLen)
        {
            // In a 64-bit process the long binding is used, and the result is narrowed back to
            // int.
            if (use_64bit_signature) {
                long iDest = destLen;
                ZLibError ret = uncompress64(dest, ref iDest, source, sourceLen);
                destLen = (int)iDest;
                return ret;
            }

            int iDestLen = destLen;
            ZLibError ret2 = uncompress32(dest, ref iDestLen, source, sourceLen);
            destLen = iDestLen;
            return ret2;
        }

        /// <summary>
        /// Evaluated once, when the class is first used; it is true when pointers are 8 bytes, as
        /// in a 64-bit process.
        /// </summary>
        private static readonly bool use_64bit_signature =
            Marshal.SizeOf(Type.GetType("System.IntPtr")) == 8;

        [DllImport("libz.so.1", EntryPoint = "zlibVersion")]
        static extern string zlibVersion();

        [DllImport("libz.so.1", EntryPoint = "compress")]
        static extern ZLibError compress(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength);

        [DllImport("libz.so.1", EntryPoint = "compress2")]
        static extern ZLibError compress2(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength,
            ZLibCompressionLevel level);

        /// <summary>
        /// Both uncompress bindings target the same native entry point and differ only in the width
        /// of their length parameters.
        /// </summary>
        [DllImport("libz.so.1", EntryPoint = "uncompress")]
        static extern ZLibError uncompress64(
            byte[] dest,
            ref long destLen,
            byte[] source,
            long sourceLen);

        [DllImport("libz.so.1", EntryPoint = "uncompress")]
        static extern ZLibError uncompress32(
            byte[] dest,
            ref int destLen,
            byte[] source,
            int sourceLen);
    }
}
