/*
 * Bit flags for an update. Each member owns one distinct bit, so any set combines. MergeCmd is 8,
 * which places it between Verbose (4) and Silent (16) by value even though it is declared last.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum UpdateFlags
    {
        None            = 0,
        Forced          = 1<<1,
        Verbose         = 1<<2,
        Silent          = 1<<4,
        MachineReadable = 1<<5,
        ShowStats       = 1<<6,
        AllWorkspacesInside = 1<<7,
        Override        = 1<<10,
        UpdateCloaked   = 1<<11,
        Fast            = 1<<12, 
        GenUpdateReport = 1<<14,
        AvoidCheckChanged = 1<<15,
        MergeCmd        = 1<<3
    }
}
