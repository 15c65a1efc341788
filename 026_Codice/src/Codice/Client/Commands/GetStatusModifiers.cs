/*
 * Flags that choose the recursion and extra information of a status query, combined bitwise.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum GetStatusModifiers
    {
        None = 0,
        Recurse = 0x1,
        WithAddedInfo = 0x2,
        WithChangedInfo = 0x4,
        WithIgnoredInfo = 0x8,
        WithNotOnDiskInfo = 0x10,
        WithLoadedRevisionInfo = 0x20
    }
}
