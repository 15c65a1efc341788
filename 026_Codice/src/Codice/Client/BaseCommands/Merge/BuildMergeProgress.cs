/*
 * Computes the totals for an update progress bar from a merge tree result. It counts the
 * operations to process, the files to download and their combined size. Nested writable-xlink
 * results are walked through an explicit stack, so all three totals add up across every xlink
 * level before they are set once at the end. For example, adds made up of one 100-byte file, one
 * directory and one xlink give 2 to process, 1 to download and 100 bytes.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public class BuildMergeProgress
    {
        public static UpdateProgress FromMergeTreeResult(
            MergeTreeResult mergeTreeResult)
        {
            UpdateProgress updateProgress = new UpdateProgress();
            // These are running totals for the whole tree. They are not reset per stack entry, so
            // counts from nested xlink results add onto the root counts.
            int totalToProcess = 0;
            int totalToDownload = 0;
            long totalSizeToDownload = 0;

            // Holds the results still to visit. Entries pop in last-in-first-out order, which does
            // not affect the totals because the counts are only summed.
            Stack<MergeTreeResult> mergeTreeResultsToWalk =
                new Stack<MergeTreeResult>();

            mergeTreeResultsToWalk.Push(mergeTreeResult);

            while(mergeTreeResultsToWalk.Count > 0)
            {
                MergeTreeResult currentMergeTreeResult =
                    mergeTreeResultsToWalk.Pop();

                // A pushed xlink result may be null, and such an entry is skipped.
                if (currentMergeTreeResult == null)
                    continue;

                foreach (DiffChanged changeToApply in currentMergeTreeResult.AddsToApply)
                {
                    Difference difference = changeToApply;

                    // An xlink add is one operation but has no content of its own, so it adds
                    // nothing to the download count or size.
                    if (difference is DiffXlinkChanged)
                    {
                        totalToProcess++;
                        continue;
                    }

                    // xlinks directories are added as added directories but
                    // they don't exist and then need to be filled in
                    // by recursively walking its contents
                    if (difference.RevInfo.Type == EnumRevisionType.enDirectory)
                        continue;

                    // Only file adds reach this point. Each is one operation and one download of
                    // RevInfo.Size bytes.
                    totalToProcess++;
                    totalToDownload++;
                    totalSizeToDownload += difference.RevInfo.Size;
                }

                // Moves and deletes each count as one operation and never add to the download
                // totals.
                foreach (DiffMoved moveToApply in currentMergeTreeResult.MovesToApply)
                {
                    Difference difference = moveToApply;

                    totalToProcess++;
                }

                foreach (DiffChanged delete in currentMergeTreeResult.DeletesToApply)
                {
                    Difference difference = delete;

                    totalToProcess++;
                }

                // Each file modified on the source counts as one operation. The source revision's
                // size is downloaded unless the source is an xlink.
                foreach (FileConflict fileConflict in
                         currentMergeTreeResult.FilesModifiedOnSource)
                {
                    totalToProcess++;

                    if (fileConflict.Src is DiffXlinkChanged)
                        continue;

                    totalToDownload++;
                    totalSizeToDownload +=
                        fileConflict.Src.RevInfo.Size;
                }

                System.Collections.ArrayList conflicts =
                    currentMergeTreeResult.GetAllDirectoryConflicts();

                foreach (DirectoryConflict dirConflict in conflicts)
                {
                    // For a writable xlink conflict, its nested merge result is queued for a later
                    // pass. The conflict's own operations are not counted here.
                    if (dirConflict is ClientWritableXlinkConflict)
                    {
                        mergeTreeResultsToWalk.Push(
                            ((ClientWritableXlinkConflict)dirConflict).
                                XlinkMergeResult.ResultConflicts);
                        continue;
                    }

                    if (dirConflict.HasOperationsToApply())
                    {
                        foreach (Difference diff in dirConflict.GetOperationsToApply())
                        {
                            totalToProcess++;

                            if (diff is DiffXlinkChanged)
                                continue;

                            // A deleted or moved diff still counts as an operation but downloads
                            // nothing. Every other status counts as a download of RevInfo.Size.
                            if (diff.Status == Difference.DiffNodeStatus.Deleted ||
                                diff.Status == Difference.DiffNodeStatus.Moved)
                                continue;

                            totalToDownload++;
                            totalSizeToDownload += diff.RevInfo.Size;
                        }
                    }

                    if (dirConflict.HasOperationsToUndo())
                    {
                        foreach (Difference diffToUndo in dirConflict.GetOperationsToUndo())
                        {
                            totalToProcess++;

                            if (diffToUndo is DiffXlinkChanged)
                                continue;

                            // Among the operations to undo, only the Deleted diffs add to the
                            // download totals. All the others count only as operations.
                            if (diffToUndo.Status != Difference.DiffNodeStatus.Deleted)
                                continue;

                            totalToDownload++;
                            totalSizeToDownload += diffToUndo.RevInfo.Size;
                        }
                    }
                }
            }

            // SetTotals takes the byte size first, then the download count, then the operation
            // count.
            updateProgress.SetTotals(totalSizeToDownload, totalToDownload, totalToProcess);
            return updateProgress;
        }
    }
}
