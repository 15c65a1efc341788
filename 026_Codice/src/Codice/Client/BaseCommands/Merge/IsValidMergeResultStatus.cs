/*
 * Decides whether a merge result is worth processing. The listed statuses mean there is nothing to
 * merge or the calculation is unusable. AncestorCalculated always counts as valid.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge
{
    public static class IsValidMergeResultStatus
    {
        public static bool Check(MergeResult merges)
        {
            switch (merges.ResultStatus)
            {
                case MergeResultStatus.MergeNotNeeded:
                    return false;

                case MergeResultStatus.AlreadySubtracted:
                    return false;

                case MergeResultStatus.MergeNotNeededAlreadyConnected:
                    return false;

                case MergeResultStatus.NotConnected:
                    return false;

                case MergeResultStatus.InvalidInterval:
                    return false;

                case MergeResultStatus.AncestorCalculated:
                    return true;

                case MergeResultStatus.AncestorNotFound:
                    return false;

                // Any other status is valid only when the result has conflicts; for example, such
                // a status with an empty conflict set returns false.
                default:
                    return !MergeConflictsAre.Empty(merges);
            }
        }
    }
}
