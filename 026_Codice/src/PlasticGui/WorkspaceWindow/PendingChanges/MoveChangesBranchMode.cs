/*
 * Two plain values: create a new branch, or select an existing one.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public enum MoveChangesBranchMode
    {
        CreateNewBranch,
        SelectExistingBranch
    }
}
