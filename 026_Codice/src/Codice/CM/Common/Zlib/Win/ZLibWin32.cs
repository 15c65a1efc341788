/*
 * Binds zlib's version, compress, compress2 and uncompress through P/Invoke to the native library
 * zlibPlastic and exposes them as IZLibCompression. Lengths are int and are passed straight
 * through by reference, so zlib's update of destLength, from dest capacity to bytes written,
 * reaches the caller directly. ZLib picks this class on Windows in processes that are not 64-bit.
 */
using System.Runtime.InteropServices;

using Codice.CM.Common.Zlib.Types;

namespace Codice.CM.Common.Zlib.Win
{
    public class ZLibWin32 : IZLibCompression
    {
        /// <summary>
        /// Base name of the native library, which the Windows loader resolves to the DLL of that
        /// name.
        /// </summary>
        private const string ZLIB_DLL = "zlibPlastic";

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

        public string ZlibVersion()
        {
            // zlibVersion returns a pointer to native text, which is copied here into a managed
            // string.
            return Marshal.PtrToStringAnsi(zlibVersion());
        }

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
    }
}
