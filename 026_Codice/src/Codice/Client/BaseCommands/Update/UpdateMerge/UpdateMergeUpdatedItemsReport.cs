/*
 * Reports the items an update merge touched to TriggerManager, as paths under the workspace client
 * path. It collects the adds, deletes and moves of the merge result, plus the source side of each
 * file modified on the source. It then recurses into the merge result of each writable xlink, so
 * nested changes are included too.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Update.UpdateMerge
{
    internal class UpdateMergeUpdatedItemsReport : TriggerManager.IUpdatedItems
    {
        internal UpdateMergeUpdatedItemsReport(WorkspaceInfo wkInfo, MergeResult merges)
        {
            mWkInfo = wkInfo;
            mMerges = merges;
        }

        List<string> TriggerManager.IUpdatedItems.GetUpdatedItemsReport()
        {
            List<Difference> updatedItems = GetAllDifferences(mMerges);
            return ConvertDifferencesToUpdatedItemsReport.Convert(
                mWkInfo.ClientPath, updatedItems);
        }

        static List<Difference> GetAllDifferences(MergeResult mergeResult)
        {
            List<Difference> result = new List<Difference>();
            FillDifferences(mergeResult, result);
            return result;
        }

        static void FillDifferences(MergeResult mergeResult, List<Difference> differences)
        {
            // A null result or a null conflict tree adds nothing. This also ends the recursion for
            // an xlink that has no merge result.
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return;

            differences.AddRange(mergeResult.ResultConflicts.AddsToApply.Cast<Difference>().ToList());
            differences.AddRange(mergeResult.ResultConflicts.DeletesToApply.Cast<Difference>().ToList());
            differences.AddRange(mergeResult.ResultConflicts.MovesToApply.Cast<Difference>().ToList());

            MergeTreeResult result = mergeResult.ResultConflicts;
            // Only the Src difference of each of these file conflicts goes into the list.
            foreach (FileConflict fileConflict in result.FilesModifiedOnSource)
                differences.Add(fileConflict.Src);

            foreach (ClientWritableXlinkConflict conflict in result.WritableXlinkConflicts)
                FillDifferences(conflict.XlinkMergeResult, differences);
        }

        WorkspaceInfo mWkInfo;
        MergeResult mMerges;
    }
}
