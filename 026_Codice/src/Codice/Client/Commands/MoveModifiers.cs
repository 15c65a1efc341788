/*
 * Bit flags for move options. Silent is 1 and the other options use bits 2 to 5, so any set
 * combines.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum MoveModifiers
    {
        None                    = 0,
        Silent                  = 1,
        MoveOnDisk              = 1<<2,
        ThrowExOnPrivateDst     = 1<<3,
        SkipCloakedCheck        = 1<<4,
        DontCreateChanges       = 1<<5
    }
}
