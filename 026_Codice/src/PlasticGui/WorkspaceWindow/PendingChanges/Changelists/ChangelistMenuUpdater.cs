/*
 * Computes which changelist context-menu operations to enable, as a set of flags built from the
 * selected pending changes and the selected changelists. Rename, delete, update and edit need at
 * least one selected changelist. Export needs exactly one user-defined changelist. Move needs at
 * least one controlled item and no private ones. Each flag is decided independently and OR-ed into
 * the result.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistMenuUpdater
    {
        public static ChangelistMenuOperations GetAvailableMenuOperations(
            SelectedChangesGroupInfo info,
            List<ChangeListInfo> selectedChangelists)
        {
            ChangelistMenuOperations operations = ChangelistMenuOperations.None;

            // If nothing at all is selected, the result is None straight away.
            if (info.SelectedCount == 0
                && selectedChangelists.Count == 0)
                return operations;

            if (selectedChangelists.Count > 0)
            {
                operations |= ChangelistMenuOperations.RenameChangelist;
                operations |= ChangelistMenuOperations.DeleteChangelist;
                operations |= ChangelistMenuOperations.UpdateChangelist;
                operations |= ChangelistMenuOperations.EditChangelist;
            }

            // Example: two user-defined changelists selected give rename, delete, update, edit and
            // AllAreUserDefined, but not export.
            if (selectedChangelists.Count == 1 &&
                selectedChangelists[0].Type == ChangeListType.UserDefined)
            {
                operations |= ChangelistMenuOperations.ExportChangelist;
            }

            if (AllAreUserDefined(selectedChangelists))
                operations |= ChangelistMenuOperations.AllAreUserDefined;

            if (info.IsAnyControlledSelected && !info.IsAnyPrivateSelected)
            {
                operations |= ChangelistMenuOperations.MoveToChangelist;
            }

            return operations;
        }

        /// <summary>
        /// Returns false for an empty list, so the AllAreUserDefined flag is never set when only
        /// changes are selected.
        /// </summary>
        static bool AllAreUserDefined(List<ChangeListInfo> selectedChangelists)
        {
            if (selectedChangelists.Count == 0)
                return false;

            foreach (ChangeListInfo changelistInfo in selectedChangelists)
            {
                if (changelistInfo.Type != ChangeListType.UserDefined)
                    return false;
            }

            return true;
        }
    }
}
