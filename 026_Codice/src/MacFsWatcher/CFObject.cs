/*
 * Imports CoreFoundation's CFRetain and CFRelease for native objects held as IntPtr. Each retain
 * needs one matching release, or the object leaks or is freed too early.
 */
using System;
using System.Runtime.InteropServices;

namespace MacFsWatcher
{
    public static class CFObject
    {
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
        internal static extern System.IntPtr CFRetain(System.IntPtr obj);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(IntPtr obj);
    }
}
