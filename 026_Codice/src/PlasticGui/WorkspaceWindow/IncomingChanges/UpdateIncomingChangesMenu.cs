/*
 * Turns a selection summary into the flag set of incoming-changes menu operations.
 * GetAvailableMenuOperations rejects empty and mixed selections, then hands off to one helper per
 * selection kind, and each helper ORs together the operations that kind allows.
 */
namespace PlasticGui.WorkspaceWindow.IncomingChanges
{
    public static class UpdateIncomingChangesMenu
    {
        public static IncomingChangesMenuOperations GetAvailableMenuOperations(
            SelectedIncomingChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return IncomingChangesMenuOperations.None;

            // When items of different kinds are mixed, all three kind flags have been cleared, so
            // no operation is offered.
            if (!info.IsDirectoryConflictsSelection 
                && !info.IsFileConflictsSelection 
                && !info.IsChangesToApplySelection)
                    return IncomingChangesMenuOperations.None;

            // For a non-empty summary built by GetSelectedIncomingChangesGroupInfo.For, at most
            // one kind flag is true, so this order only picks the matching helper.
            if (info.IsDirectoryConflictsSelection)
                return GetOperationsForDirectoryConflicts(info);

            if (info.IsFileConflictsSelection)
                return GetOperationsForFileConflicts(info);

            return GetOperationsForChangesToApplySelection(info);
        }

        static IncomingChangesMenuOperations GetOperationsForDirectoryConflicts(
            SelectedIncomingChangesGroupInfo info)
        {
            // Directory-conflict diffs are offered for a single item only, and each is added only
            // when its per-item check allowed it, so the result can still be None.
            if (info.SelectedItemsCount != 1)
                return IncomingChangesMenuOperations.None;

            IncomingChangesMenuOperations result = IncomingChangesMenuOperations.None;

            if (info.DirectoryConflictDiffInfo.IsYoursWithIncomingApplicable)
                result |= IncomingChangesMenuOperations.DiffYoursWithIncoming;

            if (info.DirectoryConflictDiffInfo.IsIncomingChangesApplicable)
                result |= IncomingChangesMenuOperations.DiffIncomingChanges;

            return result;
        }

        static IncomingChangesMenuOperations GetOperationsForFileConflicts(
            SelectedIncomingChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return IncomingChangesMenuOperations.None;

            // The three merge operations apply to any number of file conflicts.
            IncomingChangesMenuOperations result =
                IncomingChangesMenuOperations.MergeContributors |
                IncomingChangesMenuOperations.MergeKeepingSourceChanges |
                IncomingChangesMenuOperations.MergeKeepingWorkspaceChanges;

            // Diffs need exactly one non-xlink conflict. Example: two file conflicts get only the
            // three merge flags, while one plain file conflict gets all five.
            if (info.SelectedItemsCount > 1 || info.IsXlink)
                return result;

            result |= IncomingChangesMenuOperations.DiffYourChanges;
            result |= IncomingChangesMenuOperations.DiffIncomingChanges;

            return result;
        }

        static IncomingChangesMenuOperations GetOperationsForChangesToApplySelection(
            SelectedIncomingChangesGroupInfo info)
        {
            // Only a single item in the Changed category can be diffed; any other change to apply
            // gets None.
            if (info.SelectedItemsCount != 1)
                return IncomingChangesMenuOperations.None;

            if (!info.IsChanged)
                return IncomingChangesMenuOperations.None;

            return IncomingChangesMenuOperations.DiffIncomingChanges;
        }
    }
}
