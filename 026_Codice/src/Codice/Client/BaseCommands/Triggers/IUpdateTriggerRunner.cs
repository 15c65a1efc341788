/*
 * Runs update triggers for a path before and after an update.
 */
namespace Codice.Client.BaseCommands.Triggers
{
    public interface IUpdateTriggerRunner
    {
        void RunBeforeUpdateTriggers(string path);
        void RunAfterUpdateTriggers(string path, TriggerManager.IUpdatedItems updatedItems);
    }
}
