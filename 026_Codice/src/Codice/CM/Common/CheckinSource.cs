/*
 * Serializable check-in input; parentCset and newCsetId start at -1 and utcTimeTicks at zero until
 * a caller sets them.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class CheckinSource
    {
        public Codice.CM.Common.Serialization.SerializedPendingMergeLinks pendingMergeLinks;
        public string comment;
        public ulong utcTimeTicks = 0UL;
        public long parentCset = -1;
        public long newCsetId = -1;
    }
}
