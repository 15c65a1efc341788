/*
 * Flags that adjust a checkout; each value is one bit, so several combine with bitwise OR.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum CheckoutModifiers
    {
        None = 0,
        ProcessSymlinks = 0x1,
        SkipLock = 0x2,
        SkipTriggersExecution = 0x4,
        IgnoreFailed = 0x8,
        SkipUnderModifiableXlinkCheck = 0x10,
        SkipCloakedCheck = 0x20,
        SkipInputChecks = 0x40
    }
}
