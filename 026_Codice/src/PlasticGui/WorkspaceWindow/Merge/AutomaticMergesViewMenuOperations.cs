/*
 * Tells whether an item counts as modified on the source in a merge result, searching nested
 * writable xlink results recursively.
 */
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class AutomaticMergesViewMenuOperations
    {
        public static bool IsChangedItem(
            MergeTreeResult conflicts,
            object automaticMergeItem)
        {
            if (conflicts.FilesModifiedOnSource.Contains(
                    automaticMergeItem))
                return true;

            // Descends depth-first into each writable xlink's own merge result and returns true at
            // the first nesting level that contains the item.
            foreach (Codice.Client.Commands.Merge.ClientWritableXlinkConflict xlinkConflict
                     in conflicts.WritableXlinkConflicts)
            {
                if (IsChangedItem(
                    xlinkConflict.XlinkMergeResult.ResultConflicts,
                    automaticMergeItem))
                    return true;
            }

            return false;
        }
    }
}
