/*
 * Three plain values, numbered zero to two: Checkin, Update, NotificationBar.
 */
namespace PlasticGui.WorkspaceWindow.Merge
{
    public enum ShowIncomingChangesFrom
    {
        Checkin,
        Update,
        NotificationBar
    }
}
