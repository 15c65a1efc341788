/*
 * Counts unsolved directory conflicts in a merge result, returning 0 for a null result or null
 * conflict data. Unsolved conflicts in nested xlink merges are added, but only for writable xlink
 * conflicts that are already resolved.
 */
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class PendingDirectoryConflictCount
    {
        public static int Get(MergeResult merges)
        {
            if (merges == null)
                return 0;

            if (merges.ResultConflicts == null)
                return 0;

            int result = merges.ResultConflicts.GetUnsolvedDirectoryConflicts().Count;

            foreach (ClientWritableXlinkConflict xlinkConflict in
                     merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!xlinkConflict.IsResolved())
                    continue;

                // The recursion covers nested merges to any depth, and a null nested merge result
                // adds 0.
                result += PendingDirectoryConflictCount.Get(
                    xlinkConflict.XlinkMergeResult);
            }

            return result;
        }
   }
}
