/*
 * Turns a summary of the selected pending changes into the flags for the menu operations to
 * enable.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesMenuUpdater
    {
        /// <summary>
        /// An empty selection enables nothing. CheckinChanges needs at least one local change,
        /// IncludeChanges needs no private item, and ExcludeChanges needs private items only.
        /// Example: two selected items that are both private enable ExcludeChanges, plus
        /// CheckinChanges if either is a local change.
        /// </summary>
        public static PendingChangesMenuOperations GetAvailableMenuOperations(SelectedChangesGroupInfo info)
        {
            PendingChangesMenuOperations operations =
                PendingChangesMenuOperations.None;

            if (info.SelectedCount == 0)
                return operations;

            operations |= GetSingleSelectionOperations(info);

            if (info.IsAnyLocalChangeSelected)
                operations |= PendingChangesMenuOperations.CheckinChanges;

            if (!info.IsAnyPrivateSelected)
                operations |= PendingChangesMenuOperations.IncludeChanges;

            if (info.IsAnyPrivateSelected && !info.IsAnyControlledSelected)
                operations |= PendingChangesMenuOperations.ExcludeChanges;

            return operations;
        }

        /// <summary>
        /// Diff, Hijack and Undo depend on IsApplicableDiffWorkspaceContent, which
        /// BuildFromChangeInfos sets only for one selected change; Checkin is offered when that one
        /// item is private.
        /// </summary>
        static PendingChangesMenuOperations GetSingleSelectionOperations(SelectedChangesGroupInfo info)
        {
            if (info.SelectedCount != 1)
                return PendingChangesMenuOperations.None;

            var operations = PendingChangesMenuOperations.None;

            if (info.IsApplicableDiffWorkspaceContent)
            {
                operations |= PendingChangesMenuOperations.Diff;
                operations |= PendingChangesMenuOperations.Hijack;
                operations |= PendingChangesMenuOperations.Undo;
            }

            if (info.IsAnyPrivateSelected)
                operations |= PendingChangesMenuOperations.Checkin;

            return operations;
        }
    }
}
