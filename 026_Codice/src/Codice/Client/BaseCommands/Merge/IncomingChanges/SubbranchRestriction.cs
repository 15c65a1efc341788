/*
 * Rejects incoming changes that need an ancestor other than the destination changeset itself,
 * throwing with the source changeset, while a null result or any status other than
 * AncestorCalculated passes.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    internal static class SubbranchRestriction
    {
        internal static void Check(
            long srcCset,
            long dstCset,
            MergeResult result)
        {
            if (result == null)
                return;

            if (result.ResultStatus != MergeResultStatus.AncestorCalculated)
                return;

            // Only a single ancestor equal to dstCset is accepted. An empty or multi-ancestor
            // array throws.
            if (result.AncestorCsetIds.Length == 1 &&
                result.AncestorCsetIds[0] == dstCset)
                return;

            throw new CmClientException("INCOMING_CHANGES_SUBBRANCHES_NOT_SUPPORTED", srcCset);
        }
    }
}
