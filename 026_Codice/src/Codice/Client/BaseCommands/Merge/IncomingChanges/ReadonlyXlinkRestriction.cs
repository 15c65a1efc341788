/*
 * Rejects a merge result that touches read-only xlinks anywhere in its tree by throwing a
 * CmClientException with a message key; a null result or missing conflicts pass. The search checks
 * read-only xlink conflicts, added diffs and source-side modifications that change a non-writable
 * xlink, and recurses into each writable xlink's nested result.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    internal static class ReadonlyXlinkRestriction
    {
        internal static void Check(MergeResult merges)
        {
            if (merges == null)
                return;

            if (!ContainsReadonlyXlinkChanges(merges.ResultConflicts))
                return;

            throw new CmClientException("INCOMING_CHANGES_READONLY_XLINKS_NOT_SUPPORTED");
        }

        static bool ContainsReadonlyXlinkChanges(MergeTreeResult resultConflicts)
        {
            if (resultConflicts == null)
                return false;

            // Any read-only xlink conflict at this level is enough to reject the merge.
            if (resultConflicts.ReadonlyXlinkConflicts.Count > 0)
                return true;

            foreach (Difference diff in resultConflicts.AddsToApply)
            {
                if (IsReadonlyXlinkDiff(diff))
                    return true;
            }

            foreach (FileConflict conflict in resultConflicts.FilesModifiedOnSource)
            {
                // Only the source side of each file modified on source is checked.
                if (IsReadonlyXlinkDiff(conflict.Src))
                    return true;
            }

            foreach (ClientWritableXlinkConflict conflict in
                resultConflicts.WritableXlinkConflicts)
            {
                if (conflict.XlinkMergeResult == null ||
                    conflict.XlinkMergeResult.ResultConflicts == null)
                    continue;

                if (ContainsReadonlyXlinkChanges(
                    conflict.XlinkMergeResult.ResultConflicts))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only xlink change diffs count, and they are read-only when their xlink is not Writable.
        /// </summary>
        static bool IsReadonlyXlinkDiff(Difference diff)
        {
            if (!(diff is DiffXlinkChanged))
                return false;

            return !((DiffXlinkChanged)diff).Xlink.Writable;
        }
    }
}
