/*
 * Routes LZ4 compression and decompression of raw byte buffers to one of three native libraries.
 * On Windows, each call chooses between the 32-bit and 64-bit DLL by checking the pointer size of
 * the running process. On every other platform, the call goes to the shared library's standard LZ4
 * entry points. Pointers and sizes are passed straight through with no copying or checking, so
 * callers must pin the buffers and give destination sizes the native function can honour.
 */
using System;
using System.Runtime.InteropServices;
using Codice.Utils;

namespace PlasticPipe.PlasticProtocol.Lz4
{
    public static class Lz4Api
    {
        /// <summary>
        /// Each Windows DLL is bound only to its own set of externs. Since only the extern matching
        /// the process width is ever called, the DLL for the other width is never loaded.
        /// </summary>
        const string LZ4_X86_DLL = "lz4X86Plastic.dll";
        const string LZ4_X64_DLL = "lz4X64Plastic.dll";
        /// <summary>
        /// The name has no extension, which leaves the runtime to apply the platform's library
        /// prefix and suffix when it resolves it.
        /// </summary>
        const string LZ4_UNIX = "liblz4Plastic";

        [DllImport(LZ4_X86_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_compress")]
        static extern unsafe int LZ4_compress_x86(byte* source, byte* destination, int sourceSize, int maxDestSize);

        [DllImport(LZ4_X86_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_compressHC")]
        static extern unsafe int LZ4_compressHC_x86(byte* source, byte* destination, int size);

        [DllImport(LZ4_X86_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_uncompress")]
        static extern unsafe int LZ4_uncompress_x86(byte* source, byte* destination, int compressedSize, int maxDecompressedSize);

        [DllImport(LZ4_X64_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_compress")]
        static extern unsafe int LZ4_compress_x64(byte* source, byte* destination, int sourceSize, int maxDestSize);

        [DllImport(LZ4_X64_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_compressHC")]
        static extern unsafe int LZ4_compressHC_x64(byte* source, byte* destination, int size);

        [DllImport(LZ4_X64_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dll_LZ4_uncompress")]
        static extern unsafe int LZ4_uncompress_x64(byte* source, byte* destination, int compressedSize, int maxDecompressedSize);

        /// <summary>
        /// The Unix externs use the default calling convention and the standard LZ4 export names,
        /// not the dll_-prefixed names of the Windows builds.
        /// </summary>
        [DllImport(LZ4_UNIX, EntryPoint = "LZ4_compress_default")]
        static extern unsafe int LZ4_compress_default(byte* source, byte* destination, int sourceSize, int maxDestSize);

        [DllImport(LZ4_UNIX, EntryPoint = "LZ4_decompress_safe")]
        static extern unsafe int LZ4_decompress_safe(byte* source, byte* destination, int compressedSize, int maxDecompressedSize);

        public static unsafe int LZ4_compress(byte* source, byte* destination, int sourceSize, int maxDestSize)
        {
            if (PlatformIdentifier.IsWindows())
            { 
                if (Is64BitProcess())
                {
                    return LZ4_compress_x64(source, destination, sourceSize, maxDestSize);
                }
                else
                {
                    return LZ4_compress_x86(source, destination, sourceSize, maxDestSize);
                }
            } 
            else
            {
                return LZ4_compress_default(source, destination, sourceSize, maxDestSize);
            }
        }

        /// <summary>
        /// High compression has no Unix path: on any non-Windows platform this throws
        /// NotImplementedException, so code that may run there must use LZ4_compress.
        /// </summary>
        public static unsafe int LZ4_compressHC(byte* source, byte* destination, int size)
        {
            if (PlatformIdentifier.IsWindows())
            { 
                if (Is64BitProcess())
                {
                    return LZ4_compressHC_x64(source, destination, size);
                }
                else
                {
                    return LZ4_compressHC_x86(source, destination, size);
                }
            }
            else
            {
                throw new NotImplementedException("High compression is not yet available on Unix-alike OSs.");                
            }
        }

        public static unsafe int LZ4_uncompress(byte* source, byte* destination, int compressedSize, int maxDecompressedSize)
        {
            if (PlatformIdentifier.IsWindows())
            { 
                if (Is64BitProcess())
                {
                    return LZ4_uncompress_x64(source, destination, compressedSize, maxDecompressedSize);
                }
                else
                {
                    return LZ4_uncompress_x86(source, destination, compressedSize, maxDecompressedSize);
                }
            }
            else
            {
                // LZ4_decompress_safe never writes past maxDecompressedSize. It returns the number
                // of bytes produced, or a negative value when the input is malformed or would
                // overflow the destination.
                return LZ4_decompress_safe(source, destination, compressedSize, maxDecompressedSize);
            }            
        }

        /// <summary>
        /// A pointer size of 8 bytes means a 64-bit process; any other size selects the x86 DLL.
        /// </summary>
        private static bool Is64BitProcess()
        {
            return IntPtr.Size == 8;
        }
    }
}
