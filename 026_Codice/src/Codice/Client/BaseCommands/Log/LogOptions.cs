/*
 * Bit flags for a log request: None is 0 and the three others are single bits, so they combine
 * with |.
 */
using System;

namespace Codice.Client.BaseCommands.Log
{
    [Flags]
    public enum LogOptions
    {
        None = 0,
        AllBranches = 0x1,
        Ancestors = 0x2,
        FromTheBeginning = 0x4
    }
}
