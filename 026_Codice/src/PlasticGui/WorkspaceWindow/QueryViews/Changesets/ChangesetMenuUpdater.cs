/*
 * Works out which changeset context-menu actions to enable from the selection size, the mode, the
 * branches and whether the workspace is temporary, and returns them as combined flags.
 */
namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public static class ChangesetMenuUpdater
    {
        public static ChangesetMenuOperations GetAvailableMenuOperations(
            int selectedChangesetsCount,
            bool isGluonMode,
            long selectedBranchId,
            long loadedBranchId,
            bool isTemporaryWorkspace)
        {
            ChangesetMenuOperations operations = ChangesetMenuOperations.None;

            // With one changeset selected, nine actions are always offered. Five more are added
            // for non-temporary workspaces, and revert is added outside Gluon mode when the
            // selected and loaded branch ids match. With all three conditions met, the result has
            // 15 flags.
            if (selectedChangesetsCount == 1)
            {
                operations =
                    ChangesetMenuOperations.DiffChangeset |
                    ChangesetMenuOperations.DiffWithAnotherChangeset |
                    ChangesetMenuOperations.CreateBranch |
                    ChangesetMenuOperations.LabelChangeset |
                    ChangesetMenuOperations.NavigateToParent |
                    ChangesetMenuOperations.MoveChangeset |
                    ChangesetMenuOperations.DeleteChangeset |
                    ChangesetMenuOperations.BrowseRepositoryOnChangeset |
                    ChangesetMenuOperations.CreateCodeReview;

                if (!isTemporaryWorkspace)
                {
                    operations |=
                        ChangesetMenuOperations.SwitchToChangeset |
                        ChangesetMenuOperations.MergeChangeset |
                        ChangesetMenuOperations.CherrypickChangeset |
                        ChangesetMenuOperations.SubtractiveCherrypick |
                        ChangesetMenuOperations.MergeToChangeset;
                }

                if (!isGluonMode && selectedBranchId == loadedBranchId)
                    operations |= ChangesetMenuOperations.RevertToChangeset;
            }

            // Exactly two changesets enable only the three pair actions. Zero, or three or more,
            // return None.
            if (selectedChangesetsCount == 2)
            {
                operations |=
                    ChangesetMenuOperations.DiffSelectedChangesets |
                    ChangesetMenuOperations.SubtractiveIntervalCherrypick |
                    ChangesetMenuOperations.IntervalCherrypick;
            }

            return operations;
        }
    }
}
