/*
 * Turns a selection summary into the context menu operations to enable. Mixed or empty selections
 * get none. Conflicts get the merge operations, plus both diff views when a single non-xlink
 * conflict is selected.
 */
namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public static class UpdateIncomingChangesMenu
    {
        public static IncomingChangesMenuOperations GetAvailableMenuOperations(
            SelectedIncomingChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return IncomingChangesMenuOperations.None;

            // Both flags false means conflicts and changes to apply are mixed.
            if (!info.IsFileConflictsSelection &&
                !info.IsChangesToApplySelection)
                return IncomingChangesMenuOperations.None;

            // A selection made only of conflicts is handled here; anything else reaching past this
            // point holds only changes to apply.
            if (info.IsFileConflictsSelection)
                return GetOperationsForFileConflicts(info);

            return GetOperationsForChangesToApplySelection(info);
        }

        static IncomingChangesMenuOperations GetOperationsForFileConflicts(
            SelectedIncomingChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return IncomingChangesMenuOperations.None;

            IncomingChangesMenuOperations operations =
                IncomingChangesMenuOperations.MergeContributors |
                IncomingChangesMenuOperations.MergeKeepingSourceChanges |
                IncomingChangesMenuOperations.MergeKeepingWorkspaceChanges;

            // For example, two selected conflicts get only the three merge operations, while one
            // conflict also gets both diffs.
            if (info.SelectedItemsCount > 1 || info.IsXlink)
                return operations;

            operations |=
                IncomingChangesMenuOperations.DiffYoursWithIncoming |
                IncomingChangesMenuOperations.DiffIncomingChanges;

            return operations;
        }

        static IncomingChangesMenuOperations GetOperationsForChangesToApplySelection(
            SelectedIncomingChangesGroupInfo info)
        {
            // Changes to apply offer only DiffIncomingChanges, and only for a single item in the
            // Changed category.
            if (info.SelectedItemsCount != 1)
                return IncomingChangesMenuOperations.None;

            if (!info.IsChanged)
                return IncomingChangesMenuOperations.None;

            return IncomingChangesMenuOperations.DiffIncomingChanges;
        }
    }
}
