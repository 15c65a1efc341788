/*
 * Contract for an updater of the workspace mode notification, with one parameterless Update.
 */
namespace PlasticGui.WorkspaceWindow
{
    public interface IWorkspaceModeNotificationUpdater
    {
        void Update();
    }
}
