/*
 * Builds a CoreFoundation array from raw pointers, using the default allocator and no element
 * callbacks, and returns it in a SafeCreateHandle that frees it with CFRelease. With no callbacks
 * the array does not retain its elements, so they must stay alive as long as the array does.
 */
using System;
using System.Runtime.InteropServices;

namespace MacFsWatcher
{
    static class CFArray
    {
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern SafeCreateHandle CFArrayCreate(IntPtr allocator, 
            [MarshalAs (UnmanagedType.LPArray)] IntPtr[] values, 
            UIntPtr numValues, 
            IntPtr callbacks);

        public static SafeCreateHandle CFArrayCreate(IntPtr[] values, UIntPtr numValues)
        {
            return CFArrayCreate(IntPtr.Zero, values, numValues, IntPtr.Zero);
        }
    }
}
