/*
 * Bit flags for undoing a checkout. Each option owns one bit, with values from 1 to 32.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum UndoCheckoutModifiers
    {
        None    = 0,
        Recurse = 1,
        ProcessSymlinks = 1<<1,
        Silent = 1<<2,
        HandleDeletedChangesets = 1<<3,
        KeepLocalChanges = 1<<4,
        IsExternalCall = 1<<5
    }
}
