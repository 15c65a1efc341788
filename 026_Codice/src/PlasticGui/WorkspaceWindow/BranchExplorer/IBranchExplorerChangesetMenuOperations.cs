/*
 * Branch explorer changeset menu contract with one action, navigating to the parent.
 */
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public interface IBranchExplorerChangesetMenuOperations
    {
        void NavigateToParent();
    }
}
