/*
 * Declares purge option flags and the byte-backed purge status values.
 */
using System;

namespace Codice.CM.Common.Purge
{
    //
    // Enum Definitions
    //

    [Flags]
    public enum PurgeReportOptions : int
    {
        None = 0,
        IncludeItems = 1 << 0,
        /// <summary>
        /// The value 3 includes the IncludeItems bit, so HasFlag(IncludeItems) is true for
        /// IncludeRevisions.
        /// </summary>
        IncludeRevisions = (1 << 0) | (1 << 1)
    }

    [Flags]
    public enum PurgeHistoryOptions : int
    {
        None = 0,
        ReturnOnlyIdAndStatusFields = 1 << 0
    }

    public enum PurgeStatus : byte
    {
        CalculationQueued = 0,
        CalculatingRevisions = 1,
        ReadyToPurge = 2,
        PurgeQueued = 3,
        /// <summary>
        /// Implicit values continue from 3: Purging is 4, PurgeCompleted 5, PurgeFailed 6 and
        /// Deleting 7.
        /// </summary>
        Purging,
        PurgeCompleted,
        PurgeFailed,
        Deleting
    }
}
