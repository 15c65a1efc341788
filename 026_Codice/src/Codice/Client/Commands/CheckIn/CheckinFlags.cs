/*
 * Bit flags for checkin options. Each member except None has its own bit, so any set of options
 * can be ORed together.
 */
using System;

namespace Codice.Client.Commands.CheckIn
{
    [Flags]
    public enum CheckinFlags
    {
        None = 0,
        Forced = 1,
        ForceKeepWritable = 1 << 1,
        ProcessSymlinks = 1 << 3,
        Full = 1 << 4,
        Recurse = 1 << 5,
        MachineReadable = 1 << 6,
        Silent = 1 << 7,
        Shelve = 1 << 8
    }
}
