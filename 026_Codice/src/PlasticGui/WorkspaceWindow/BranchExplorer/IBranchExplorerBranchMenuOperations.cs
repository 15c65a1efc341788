/*
 * Branch explorer branch menu contract: navigation to the base, plus one filter method for each
 * CustomFilterType value.
 */
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public interface IBranchExplorerBranchMenuOperations
    {
        void NavigateToBase();

        void FilterSelectedBranches();

        void FilterSelectedAndRelatedBranches();

        void FilterSelectedBranchesPendingMerges();
    }
}
