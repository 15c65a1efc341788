/*
 * Move operation options. Only SkipUnderModifiableXlinkCheck is defined besides None.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum OpMoveOptions
    {
        None = 0,
        SkipUnderModifiableXlinkCheck = 1,
    }
}
