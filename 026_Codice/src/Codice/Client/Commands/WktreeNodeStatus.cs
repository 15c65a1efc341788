/*
 * Node status bits. Private is 0, so HasFlag(Private) is true for every value; test for Private by
 * equality instead.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum WktreeNodeStatus : int
    {
        Private = 0,
        Checkedout = 1,
        ContainsChanges = 1 << 1,
        Checkedin = 1 << 2,
        Ignored = 1 << 3,
        Moved = 1 << 4
    }
}
