/*
 * Exposes zlib through IZLibCompression by P/Invoking the library named "z", which the runtime
 * resolves using its platform naming rules. Each operation has an int-length binding and a
 * long-length binding to the same native entry point, and the wrappers pick one from the pointer
 * size. They use the long binding in 64-bit processes, where zlib's length arguments are 64 bits
 * on Unix. The caller's int length is widened into a local, passed by reference so zlib can
 * overwrite it with the bytes produced, and then narrowed back.
 */
using System;
using System.Runtime.InteropServices;

using Codice.CM.Common.Zlib.Types;

namespace Codice.CM.Common.Zlib.Unix
{
    public class ZLibUnix : IZLibCompression
    {

        public string ZlibVersion()
        {
            // Taking the result as a pointer and copying it with PtrToStringAnsi leaves zlib's
            // native text untouched.
            return Marshal.PtrToStringAnsi(zlibVersionPtr());
        }

        public ZLibError Compress(byte[] dest, ref int destLength, byte[] source, int sourceLength)
        {
            // Example: with destLength 1024 in a 64-bit process, 1024 goes in as a long, zlib
            // writes back the compressed size, say 300, and destLength becomes 300.
            if (use_64bit_signature) {
                long lDest = destLength;
                ZLibError ret64 = compress64(dest, ref lDest, source, sourceLength);
                destLength = (int)lDest;
                return ret64;
            }

            int iDest = destLength;
            ZLibError ret = compress(dest, ref iDest, source, sourceLength);
            destLength = iDest;
            return ret;
        }

        public ZLibError Compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level)
        {
            if (use_64bit_signature) {
                long lDest = destLength;
                ZLibError ret64 = compress2_64(dest, ref lDest, source, sourceLength, level);
                destLength = (int)lDest;
                return ret64;
            }

            int iDest = destLength;
            ZLibError ret = compress2(dest, ref iDest, source, sourceLength, level);
            destLength = iDest;
            return ret;
        }

        public ZLibError Uncompress(byte[] dest, ref int destLen, byte[] source, int sourceLen)
        {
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
        /// Computed once from the pointer size; all three operations share it.
        /// </summary>
        private static readonly bool use_64bit_signature =
            Marshal.SizeOf(Type.GetType("System.IntPtr")) == 8;

        [DllImport("z", EntryPoint = "zlibVersion")]
        static extern string zlibVersion();

        [DllImport("z", EntryPoint = "zlibVersion")]
        static extern IntPtr zlibVersionPtr();

        [DllImport("z", EntryPoint = "compress")]
        static extern ZLibError compress64(
            byte[] dest,
            ref long destLength,
            byte[] source,
            long sourceLength);

        [DllImport("z", EntryPoint = "compress2")]
        static extern ZLibError compress2_64(
            byte[] dest,
            ref long destLength,
            byte[] source,
            long sourceLength,
            ZLibCompressionLevel level);

        /// <summary>
        /// int-length compress and compress2 bindings, used outside 64-bit processes.
        /// </summary>
        [DllImport("z", EntryPoint = "compress")]
        static extern ZLibError compress(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength);

        [DllImport("z", EntryPoint = "compress2")]
        static extern ZLibError compress2(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength,
            ZLibCompressionLevel level);

        /// <summary>
        /// Uses the same entry point as uncompress32; only the width of the lengths differs.
        /// </summary>
        [DllImport("z", EntryPoint = "uncompress")]
        static extern ZLibError uncompress64(
            byte[] dest,
            ref long destLen,
            byte[] source,
            long sourceLen);

        [DllImport("z", EntryPoint = "uncompress")]
        static extern ZLibError uncompress32(
            byte[] dest,
            ref int destLen,
            byte[] source,
            int sourceLen);
    }
}
