/*
 * Works out which branch context-menu operations are enabled from the number of selected branches
 * and whether the workspace is temporary. Flags build up in tiers: an empty selection gets none,
 * any selection gets delete and filter, a single selection adds the per-branch operations, and a
 * non-temporary workspace also adds switching and merging.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public static class BranchMenuUpdater
    {
        public static BranchMenuOperations GetAvailableMenuOperations(
                int selectedBranchesCount,
                bool isTemporaryWorkspace)
        {
            if (selectedBranchesCount == 0)
                return BranchMenuOperations.None;

            BranchMenuOperations operations =
                BranchMenuOperations.Delete   |
                BranchMenuOperations.FilterSelected   ;

            // the multiple-select mode only deletes
            // and applies the filter
            if (selectedBranchesCount > 1)
                return operations;

            operations = operations | 
                BranchMenuOperations.CreateBranch |
                BranchMenuOperations.CreateTopLevelBranch |
                BranchMenuOperations.DiffBranch |
                BranchMenuOperations.DiffWithAnotherBranch |
                BranchMenuOperations.ViewChangesets |
                BranchMenuOperations.Rename |
                BranchMenuOperations.Replicate |
                BranchMenuOperations.NavigateToBase |
                BranchMenuOperations.CreateCodeReview |
                BranchMenuOperations.ViewPermissions;

            // Temporary workspaces never get switch, merge, cherry-pick or merge-to, so a single
            // selection there stops at this tier.
            if (isTemporaryWorkspace)
                return operations;

            // A single branch in a normal workspace gets every flag listed in this method.
            return operations |
                BranchMenuOperations.SwitchToBranch |
                BranchMenuOperations.MergeBranch |
                BranchMenuOperations.CherryPickBranch |
                BranchMenuOperations.MergeToBranch;
        }
    }
}
