/*
 * Reports whether a merge result has file conflicts, either at the top level or inside the merge
 * result of any writable xlink. It recurses through xlinks nested at any depth.
 */
using Codice.CM.Common.Merge;

using Codice.Client.Commands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeTreeResultParser
    {
        /// <summary>
        /// A null result counts as no conflicts, which also ends the recursion.
        /// </summary>
        public static bool HasFileConflicts(MergeTreeResult conflicts)
        {
            if (conflicts == null)
                return false;

            if (conflicts.FileConflicts.Count > 0)
                return true;

            return HasWritableXlinkFileConflicts(conflicts.WritableXlinkConflicts);
        }

        static bool HasWritableXlinkFileConflicts(
            Codice.CM.Common.Serialization.MergeConflictArray writableXlinkConflicts)
        {
            if (writableXlinkConflicts == null ||
                writableXlinkConflicts.Count == 0)
                return false;

            foreach (ClientWritableXlinkConflict writableXlinkConflict in writableXlinkConflicts)
            {
                // Not loaded writable xlinks DO NOT have merge results
                if (writableXlinkConflict.XlinkMergeResult == null)
                    continue;

                // The search recurses into the xlink's own result and stops at the first conflict
                // found.
                if (HasFileConflicts(writableXlinkConflict.XlinkMergeResult.ResultConflicts))
                    return true;
            }

            return false;
        }
    }
}
