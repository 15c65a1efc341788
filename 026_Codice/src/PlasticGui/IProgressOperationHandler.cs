/*
 * Contract with one bool check for an operation in progress; IWorkspaceWindow declares a method
 * with the same signature.
 */
namespace PlasticGui
{
    public interface IProgressOperationHandler
    {
        bool CheckOperationInProgress();
    }
}
