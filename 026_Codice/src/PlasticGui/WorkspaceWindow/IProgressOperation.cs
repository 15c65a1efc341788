/*
 * Contract for an operation in progress that can be retried or closed.
 */
namespace PlasticGui.WorkspaceWindow
{
    public interface IProgressOperation
    {
        void Retry();
        void Close();
    }
}
