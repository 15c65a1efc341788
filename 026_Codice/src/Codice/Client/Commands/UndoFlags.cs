/*
 * Undo kinds as bits. All is 15, which equals 1|2|4|8, all four kinds together.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum UndoFlags
    {
        None = 0,
        Changed = 1,
        Deleted = 2,
        Moved = 4,
        Added = 8,
        All = 15
    }
}
