/*
 * Hooks to run triggers before and after a partial update of a path.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Triggers
{
    public interface IPartialUpdateTriggerRunner
    {
        void RunBeforeUpdateTriggers(string path);
        void RunAfterUpdateTriggers(string path, TriggerManager.IUpdatedItems updatedItems);
    }
}
