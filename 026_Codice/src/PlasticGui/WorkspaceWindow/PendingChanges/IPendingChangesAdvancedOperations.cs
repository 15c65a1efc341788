/*
 * Declares the advanced operations a pending-changes view can trigger.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public interface IPendingChangesAdvancedOperations
    {
        void Shelve();
        void UndoUnchanged();
        void CheckinChangesToADifferentBranch();
    }
}
