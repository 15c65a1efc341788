/*
 * Two plain values: create a new branch, or select an existing one.
 */
namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public enum MoveChangesetsBranchMode
    {
        CreateNewBranch,
        SelectExistingBranch
    }
}
