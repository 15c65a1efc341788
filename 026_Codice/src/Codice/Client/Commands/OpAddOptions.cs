/*
 * Add options as bit flags. The two defined bits, 1 and 2, combine freely.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum OpAddOptions
    {
        None = 0,
        SkipUnderModifiableXlinkCheck = 1,
        IgnoreFailed = 2,
    }
}
