/*
 * Creates CoreFoundation strings from managed strings as UTF-8 and returns them in a
 * SafeCreateHandle that frees them with CFRelease. The private enum lists CoreFoundation's
 * built-in encoding identifiers, and only UTF-8 is passed from here.
 */
using System;
using System.Runtime.InteropServices;

namespace MacFsWatcher
{
    public static class CFString
    {
        /// <summary>
        /// Ansi marshaling hands the native call a null-terminated byte buffer, which it reads in
        /// the encoding given as the last argument.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", 
            CharSet = CharSet.Ansi)]
        static extern SafeCreateHandle CFStringCreateWithCString(
            IntPtr allocator, 
            string str, 
            CFStringBuiltInEncodings encoding);

        internal static SafeCreateHandle CFStringCreateWithCString(string str)
        {
            // Uses the default allocator. A failed conversion returns an invalid handle, which
            // callers check through IsInvalid.
            return CFStringCreateWithCString(
                IntPtr.Zero,
                str,
                CFStringBuiltInEncodings.kCFStringEncodingUTF8);
        }

        enum CFStringBuiltInEncodings : uint
        {
            kCFStringEncodingMacRoman = 0x0,
            kCFStringEncodingWindowsLatin1 = 0x0500,
            kCFStringEncodingISOLatin1 = 0x0201,
            kCFStringEncodingNextStepLatin = 0x0B01,
            kCFStringEncodingASCII = 0x0600,
            kCFStringEncodingUnicode = 0x0100,
            kCFStringEncodingUTF8 = 0x08000100,
            kCFStringEncodingNonLossyASCII = 0x0BFF,
            kCFStringEncodingUTF16 = 0x0100,
            kCFStringEncodingUTF16BE = 0x10000100,
            kCFStringEncodingUTF16LE = 0x14000100,
            kCFStringEncodingUTF32 = 0x0c000100,
            kCFStringEncodingUTF32BE = 0x18000100,
            kCFStringEncodingUTF32LE = 0x1c000100
        }
    }
}
