/*
 * Turns the permissions in a selection's group info into a flag set of the diff tree context-menu
 * operations to offer. Each permitted operation adds its flag, and when no operation is permitted
 * the result is None.
 */
namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffTreeViewMenuUpdater
    {
        public static DiffTreeViewMenuOperations GetAvailableMenuOperations(
            SelectedDiffsGroupInfo groupInfo)
        {
            DiffTreeViewMenuOperations operations = DiffTreeViewMenuOperations.None;

            if (groupInfo.AllowSaveAsSelection)
                operations |= DiffTreeViewMenuOperations.Save;

            if (groupInfo.AllowDiffSelection)
                operations |= DiffTreeViewMenuOperations.Diff;

            if (groupInfo.AllowHistorySelection)
                operations |= DiffTreeViewMenuOperations.History;

            if (groupInfo.AllowRevertChangesSelection)
                operations |= DiffTreeViewMenuOperations.Revert;

            if (groupInfo.AllowUndeleteSelection)
                operations |= DiffTreeViewMenuOperations.Undelete;

            if (groupInfo.AllowUndeleteToSpecifiedPathsSelection)
                operations |= DiffTreeViewMenuOperations.UndeleteTo;

            return operations;
        }
    }
}
