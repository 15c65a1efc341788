using System;
using System.Runtime.InteropServices;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// Sequential layout keeps declaration order; field order and widths must match the native
    /// entry, or every later field is read at the wrong offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    internal struct FtsEnt
    {
        internal IntPtr Cycle;
        internal IntPtr Parent;
        internal IntPtr Link;

        internal long Number;
        internal IntPtr Pointer;

        internal IntPtr AccPath;
        internal IntPtr Path;

        internal int Errno;
        internal int SymFd;

        internal ushort PathLen;
        internal ushort NameLen;

        internal ulong Ino;
        internal int Dev;

        internal ulong Nlink;

        internal short Level;
        internal FtsInfo Info;
        internal FtsFlags Flags;
        internal FtsInstructions Instr;

        internal IntPtr Statp;

        /// <summary>
        /// The first byte of the name: the native entry holds the name inline from here, so it is
        /// read at the entry's own address plus this field's offset, not from a copy.
        /// </summary>
        internal byte Name;
    }
}
