/*
 * Builds an ExplainMergeData from a merge source and its result. The top-level merge gets one
 * entry. Then the builder descends into the merge source and result of each writable xlink
 * conflict, recursing depth-first, so nested xlinked repositories follow their parent in the list.
 * A merge judged empty is skipped together with everything nested beneath it.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands.Merge;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class ExplainMergeDataBuilder
    {
        public static ExplainMergeData BuildExplainMergeData(
            MergeSource mergeSource,
            MergeResult mergeResult)
        {
            ExplainMergeData result = new ExplainMergeData();

            FillExplainMergeDataList(
                mergeSource,
                mergeResult,
                result.RepositoryExplainMergeDataList);

            return result;
        }

        static void FillExplainMergeDataList(
            MergeSource mergeSource,
            MergeResult mergeResult,
            List<RepositoryExplainMergeData> explainMergeDataList)
        {
            // Returning here also skips that merge's xlink conflicts, so nothing under an empty
            // merge is listed.
            if (IsEmptyMerge(mergeSource, mergeResult))
                return;

            RepositoryExplainMergeData repExplainMergeData =
                new RepositoryExplainMergeData(mergeSource, mergeResult);

            explainMergeDataList.Add(repExplainMergeData);

            // Without a conflicts object there are no xlinked repositories to add.
            if (mergeResult.ResultConflicts == null)
                return;

            foreach (ClientWritableXlinkConflict conflict in
                     mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                FillExplainMergeDataList(
                    conflict.XlinkMergeSource,
                    conflict.XlinkMergeResult,
                    explainMergeDataList);
            }
        }

        /// <summary>
        /// A merge counts as empty in three cases. The first is a null source, a negative source
        /// changeset or a null result. The second is a result status of AlreadySubtracted or
        /// MergeNotNeeded. The third is a status of MergeNotNeededAlreadyConnected. For example,
        /// srcCsetId -1 is empty. When the result is null, the left side is already true, so the
        /// right side is never evaluated.
        /// </summary>
        static bool IsEmptyMerge(MergeSource mergeSource, MergeResult mergeResult)
        {
            return
                !(mergeSource != null
                && mergeSource.srcCsetId >= 0
                && mergeResult != null
                && (mergeResult.ResultStatus != MergeResultStatus.AlreadySubtracted
                && mergeResult.ResultStatus != MergeResultStatus.MergeNotNeeded))
                || mergeResult.ResultStatus == MergeResultStatus.MergeNotNeededAlreadyConnected;
        }
    }
}
