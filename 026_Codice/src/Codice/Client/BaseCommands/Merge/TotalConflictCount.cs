/*
 * Totals all conflicts in a merge result: plain directory, readonly xlink and file conflicts, plus
 * writable xlink conflicts. Returns 0 for a null result or null conflict data.
 */
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class TotalConflictCount
    {
        public static int Get(MergeResult merges)
        {
            if (merges == null)
                return 0;

            if (merges.ResultConflicts == null)
                return 0;

            int result = merges.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts().Count +
                merges.ResultConflicts.ReadonlyXlinkConflicts.Count +
                merges.ResultConflicts.FileConflicts.Count;

            foreach (ClientWritableXlinkConflict xlinkConflict in
                     merges.ResultConflicts.WritableXlinkConflicts)
            {
                // An unresolved writable xlink conflict counts as 1. A resolved one is replaced by
                // the total of its nested merge. For example, 2 directory, 1 readonly xlink and 3
                // file conflicts plus one unresolved writable xlink give 7.
                result += xlinkConflict.IsResolved() ?
                    TotalConflictCount.Get(xlinkConflict.XlinkMergeResult) : 1;
            }

            return result;
        }
    }
}
