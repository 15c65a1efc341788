/*
 * Gives a yes or no answer on continuing despite pending changes.
 */
namespace Codice.Client.Commands
{
    public interface IContinueWithPendingChangesQuestioner
    {
        bool ContinueWithPendingChanges();
    }
}
