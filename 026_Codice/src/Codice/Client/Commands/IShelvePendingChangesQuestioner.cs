/*
 * Asks whether pending changes should be shelved and answers with a boolean.
 */
namespace Codice.Client.Commands
{
    public interface IShelvePendingChangesQuestioner
    {
        bool ShelvePendingChanges();
    }
}
