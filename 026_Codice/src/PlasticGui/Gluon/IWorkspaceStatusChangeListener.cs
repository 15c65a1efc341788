/*
 * Listener contract with a single parameterless callback for workspace status changes.
 */
namespace PlasticGui.Gluon
{
    public interface IWorkspaceStatusChangeListener
    {
        void OnWorkspaceStatusChanged();
    }
}
