/*
 * Produces the updated-items report for the trigger manager by collecting the differences held in
 * a merge result and converting them against the workspace client path. Collection reads the adds,
 * deletes, moves and modified files of the merge tree result, then recurses into the nested merge
 * result of each writable xlink conflict, so every level ends up in one flat list.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.Triggers;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Update
{
    internal class IncomingChangesUpdatedItemsReport : TriggerManager.IUpdatedItems
    {
        private WorkspaceInfo mWkInfo;
        private MergeResult mMerges;

        internal IncomingChangesUpdatedItemsReport(WorkspaceInfo wkInfo, MergeResult merges)
        {
            mWkInfo = wkInfo;
            mMerges = merges;
        }

        /// <summary>
        /// The report is rebuilt from the stored merge result on each call; a missing result or
        /// conflict tree reaches the converter as an empty list.
        /// </summary>
        List<string> TriggerManager.IUpdatedItems.GetUpdatedItemsReport()
        {
            List<Difference> differences = GetAllDifferences(mMerges);
            return ConvertDifferencesToUpdatedItemsReport.Convert(mWkInfo.ClientPath, differences);
        }

        static List<Difference> GetAllDifferences(MergeResult mergeResult)
        {
            List<Difference> differences = new List<Difference>();
            FillDifferences(mergeResult, differences);
            return differences;
        }

        static void FillDifferences(MergeResult mergeResult, List<Difference> differences)
        {
            // A null result or conflict tree adds nothing, which also ends the recursion for an
            // xlink conflict with no nested result.
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return;

            // List order is adds, deletes, moves, then modified files, then each xlink conflict's
            // differences, depth first.
            differences.AddRange(mergeResult.ResultConflicts.AddsToApply.Cast<Difference>().ToList());
            differences.AddRange(mergeResult.ResultConflicts.DeletesToApply.Cast<Difference>().ToList());
            differences.AddRange(mergeResult.ResultConflicts.MovesToApply.Cast<Difference>().ToList());

            MergeTreeResult mergeTreeResult = mergeResult.ResultConflicts;

            // For a modified file only the source side of the conflict is reported.
            foreach (FileConflict fileConflict in mergeTreeResult.FilesModifiedOnSource)
                differences.Add(fileConflict.Src);

            foreach (Codice.Client.Commands.Merge.ClientWritableXlinkConflict conflict in mergeTreeResult.WritableXlinkConflicts)
                FillDifferences(conflict.XlinkMergeResult, differences);
        }
    }
}
