/*
 * Picks the context-menu diff title for a directory conflict by finding which conflict list of the
 * merge result holds it, searching nested writable xlink results recursively.
 */
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class DirectoryConflictViewMenuOperations
    {
        public static string GetContextMenuTitleForDirectoryConflict(
            MergeTreeResult conflicts,
            DirectoryConflict conflict)
        {
            // The order of these checks decides the title if a conflict sits in more than one
            // list. The first list that contains it wins.
            if (conflicts.EvilTwins.Contains(conflict))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationEvilTwin);

            if (conflicts.AddMoveConflicts.Contains(conflict))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationAddMove);

            if (conflicts.CyleMoveConflicts.Contains(conflict))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationCycleMove);

            if (conflicts.DeleteMoveConflicts.Contains(conflict))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationDeleteMove);

            if (conflicts.MoveAddConflicts.Contains(conflict))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationMoveAdd);

            // Conflicts found in none of these seven lists, such as change-delete or loaded-twice,
            // fall through to the xlink search and end up null if it finds nothing.
            if (conflicts.MoveDeleteConflicts.Contains(conflict))
               return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationMoveDelete);

            if (conflicts.MovedEvilTwins.Contains(conflict))
               return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSourceWithDestinationMoveEvilTwin);

            // Top-level lists are searched before any nested result. Each xlink's result is
            // searched fully, including its own nested xlinks, before moving to the next xlink.
            foreach (Codice.Client.Commands.Merge.ClientWritableXlinkConflict xlinkConflict
                     in conflicts.WritableXlinkConflicts)
            {
                string diffTitle = GetContextMenuTitleForDirectoryConflict(
                    xlinkConflict.XlinkMergeResult.ResultConflicts, conflict);

                // A null or empty title from a nested search means not found there, so the loop
                // moves on to the next xlink.
                if (!string.IsNullOrEmpty(diffTitle))
                    return diffTitle;
            }

            return null;
        }
    }
}
