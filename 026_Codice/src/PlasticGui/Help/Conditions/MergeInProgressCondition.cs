/*
 * Treats a merge as in progress exactly when a pending merge link is present, that is, not null.
 */
using Codice.CM.Common.Merge;

namespace PlasticGui.Help.Conditions
{
    public static class MergeInProgressCondition
    {
        internal static bool Evaluate(
            PendingMergeLink pendingMergeLink)
        {
            return !(pendingMergeLink == null);
        }
    }
}
