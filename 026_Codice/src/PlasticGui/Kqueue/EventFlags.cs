/*
 * kqueue event flags as 16-bit bit flags matching kevent's; SystemFlags, 0xf000, is Flag0, Flag1,
 * Error and EOF combined.
 */
using System;

namespace PlasticGui.Kqueue
{
    [Flags]
    internal enum EventFlags : ushort
    {
        Add = 0x0001,
        Delete = 0x0002,
        Enable = 0x0004,
        Disable = 0x0008,
        OneShot = 0x0010,
        Clear = 0x0020,
        Receipt = 0x0040,
        Dispatch = 0x0080,
        Flag0 = 0x1000,
        Flag1 = 0x2000,
        SystemFlags = 0xf000,
        EOF = 0x8000,
        Error = 0x4000
    }
}
