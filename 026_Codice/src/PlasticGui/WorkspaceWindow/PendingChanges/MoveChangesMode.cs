/*
 * A single value, MoveAndCheckin, which is zero and so the default.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public enum MoveChangesMode
    {
        MoveAndCheckin
    }
}
