/*
 * Flag set for an item's icon state, one bit per state from bit 0 to bit 15, so states combine
 * with bitwise OR.
 */
using System;

namespace Codice.ThemeImages
{
    [Flags]
    public enum ItemIconImageType
    {
        /// <summary>
        /// Private is zero, the value when no flag is set. HasFlag(Private) is true for any value,
        /// so Private must be tested by comparing for equality.
        /// </summary>
        Private              = 0,
        Ignored              = 1 << 0,
        Controlled           = 1 << 1,
        Changed              = 1 << 2,
        CheckedOut           = 1 << 3,
        NotOnDisk            = 1 << 4,
        NotOnWorkspace       = 1 << 5,
        CONotOnWorkspace     = 1 << 6,
        Cloaked              = 1 << 7,
        XLink                = 1 << 8,
        Deleted              = 1 << 9,
        HiddenChanged        = 1 << 10,
        UnresolvedXLink      = 1 << 11,
        Transformed          = 1 << 12,
        Locked               = 1 << 13,
        OutOfDate            = 1 << 14,
        Retained             = 1 << 15
    }
}
