/*
 * Checkout options as bit flags, with values 1, 2 and 4 that combine freely.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum OpCheckoutOptions
    {
        None = 0, 
        SkipLock = 1,
        SkipUnderModifiableXlinkCheck = 2,
        IgnoreFailed = 4
    }
}
