/*
 * Mirrors the native kqueue kevent record with sequential layout for interop. Dispose frees UData
 * with FreeHGlobal, so UData must be zero or come from AllocHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace PlasticGui.Kqueue
{
    [StructLayout(LayoutKind.Sequential)]
    struct Kevent : IDisposable
    {
        public UIntPtr Ident;
        public EventFilter Filter;
        public EventFlags EventFlags;
        public FilterFlags FilterFlags;
        public IntPtr Data;
        public IntPtr UData;

        public void Dispose()
        {
            if (UData != IntPtr.Zero) Marshal.FreeHGlobal(UData);
        }
    }
}
