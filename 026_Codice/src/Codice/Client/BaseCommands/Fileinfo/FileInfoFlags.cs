/*
 * Bit flags choosing which extra file details to fetch; All sets both bits.
 */
using System;

namespace Codice.Client.BaseCommands.Fileinfo
{
    [Flags]
    public enum FileInfoFlags
    {
        None = 0,
        HeadRevisionInfo = 0x1,
        LockInfo = 0x2,
        All = HeadRevisionInfo|LockInfo
    }
}
