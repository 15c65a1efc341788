/*
 * Flags for a find-changed run; each is one bit and combines with others.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum FindChangedModifiers
    {
        None = 0,
        RecurseZero = 0x1,
        RecurseInfinite = 0x2,
        OnlyChanged = 0x4,
        CheckContent = 0x8,
        DontCheckRoot = 0x10
    }
}
