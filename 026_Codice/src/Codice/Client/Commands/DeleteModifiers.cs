/*
 * Flags that adjust a delete; each value is one bit, so any set combines into one value.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum DeleteModifiers
    {
        None = 0,
        DeleteOnDisk = 0x1,
        CheckOutParent = 0x2,
        DontThrowOnError = 0x4,
        SkipCloakedCheck = 0x8,
        PreserveChanged = 0x10,
        DontCreateChanges = 0x20
    }
}
