/*
 * Runs the before and after update triggers for partial updates through TriggerManager, and skips
 * both when the path resolves to no repository.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Triggers
{
    public class PartialUpdateTriggerRunner : IPartialUpdateTriggerRunner
    {
        void IPartialUpdateTriggerRunner.RunBeforeUpdateTriggers(string path)
        {
            RepositoryInfo rep;

            if (!TriggerManager.TryGetServerFromPath(path, out rep))
                return;

            // A partial update has no single source or destination changeset, so -1 goes in for
            // both ids; the after-update call below does the same.
            TriggerManager.RunBeforeUpdateTriggers(rep, path, -1, -1);
        }

        void IPartialUpdateTriggerRunner.RunAfterUpdateTriggers(
            string path,
            TriggerManager.IUpdatedItems updatedItems)
        {
            RepositoryInfo rep;

            if (!TriggerManager.TryGetServerFromPath(path, out rep))
                return;

            TriggerManager.RunAfterUpdateTriggers(rep, path, updatedItems, -1, -1);
        }
    }
}
