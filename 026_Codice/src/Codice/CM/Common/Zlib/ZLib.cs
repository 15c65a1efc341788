/*
 * Acts as the static front door to zlib: every call goes through GetZlibInstance, which picks a
 * platform binding on first use and reuses it afterwards. The destLength and destLen arguments are
 * in-out, giving the dest capacity on entry and the produced size on return.
 */
using System;

using Codice.CM.Common.Zlib.Types;
using Codice.CM.Common.Zlib.Unix;
using Codice.CM.Common.Zlib.Win;
using Codice.Utils;

namespace Codice.CM.Common.Zlib
{
    public static class ZLib
    {
        public static string GetZLibVersion()
        {
            return GetZlibInstance().ZlibVersion();
        }

        public static ZLibError Compress(
            byte[] dest, ref int destLength, byte[] source, int sourceLength)
        {
            return GetZlibInstance().Compress(dest, ref destLength, source, sourceLength);
        }

        public static ZLibError CompressWithLevel(
            byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level)
        {
            return GetZlibInstance().Compress2(dest, ref destLength, source, sourceLength, level);
        }

        public static ZLibError Uncompress(
            byte[] dest, ref int destLen, byte[] source, int sourceLen)
        {
            return GetZlibInstance().Uncompress(dest, ref destLen, source, sourceLen);
        }

        static IZLibCompression GetZlibInstance()
        {
            // Once chosen, the binding stays the same for the life of the process.
            if (mInstance != null)
                return mInstance;

            if (!PlatformIdentifier.IsWindows())
            {
                mInstance = new ZLibUnix();
                return mInstance;
            }

            // On Windows the native library must match the process bitness, so 8-byte pointers
            // select the 64-bit library.
            mInstance = Is64BitProcess() ? (IZLibCompression)new ZLibWin64() : new ZLibWin32();

            return mInstance;
        }

        static bool Is64BitProcess()
        {
            return IntPtr.Size == 8;
        }

        static IZLibCompression mInstance;
    }
}
