/*
 * Provides the same P/Invoke bindings as the 32-bit Windows class, but loads them from
 * zlib64Plastic, the library ZLib selects when IntPtr is 8 bytes. Int lengths pass straight
 * through by reference. On Windows, zlib's unsigned long length type stays 32 bits even in 64-bit
 * processes, so no widening is needed, unlike the Unix bindings.
 */
using System.Runtime.InteropServices;

using Codice.CM.Common.Zlib.Types;

namespace Codice.CM.Common.Zlib.Win
{
    public class ZLibWin64 : IZLibCompression
    {
        private const string ZLIB_DLL = "zlib64Plastic";

        #region IZLibCompression Members

        public string ZlibVersion()
        {
            // The version pointer refers to native text and is copied into a managed string.
            return Marshal.PtrToStringAnsi(zlibVersion());
        }

        /// <summary>
        /// On return, destLength holds the number of compressed bytes zlib wrote.
        /// </summary>
        public ZLibError Compress(byte[] dest, ref int destLength, byte[] source, int sourceLength)
        {
            return compress(dest, ref destLength, source, sourceLength);
        }

        public ZLibError Compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level)
        {
            return compress2(dest, ref destLength, source, sourceLength, level);
        }

        public ZLibError Uncompress(byte[] dest, ref int destLen, byte[] source, int sourceLen)
        {
            return uncompress(dest, ref destLen, source, sourceLen);
        }
        #endregion

        #region Externals

        [DllImport(ZLIB_DLL, EntryPoint = "zlibVersion")]
        private static extern System.IntPtr zlibVersion();

        [DllImport(ZLIB_DLL, EntryPoint = "compress")]
        private static extern ZLibError compress(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength);

        [DllImport(ZLIB_DLL, EntryPoint = "compress2")]
        private static extern ZLibError compress2(
            byte[] dest,
            ref int destLength,
            byte[] source,
            int sourceLength,
            ZLibCompressionLevel level);

        [DllImport(ZLIB_DLL, EntryPoint = "uncompress")]
        private static extern ZLibError uncompress(
            byte[] dest,
            ref int destLen,
            byte[] source,
            int sourceLen);
        #endregion
    }
}
