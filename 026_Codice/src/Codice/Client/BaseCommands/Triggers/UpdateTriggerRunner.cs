/*
 * Finds the repository for the path through TriggerManager and runs the before- or after-update
 * triggers, passing -1L for both numeric arguments. When no repository is found for the path,
 * nothing runs. These are explicit interface implementations, so they can only be called through
 * an IUpdateTriggerRunner reference.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Triggers
{
    public class UpdateTriggerRunner : IUpdateTriggerRunner
    {
        void IUpdateTriggerRunner.RunBeforeUpdateTriggers(string path)
        {
            RepositoryInfo repInfo;
            if (!TriggerManager.TryGetServerFromPath(path, out repInfo))
                return;

            TriggerManager.RunBeforeUpdateTriggers(repInfo, path, -1L, -1L);
        }

        void IUpdateTriggerRunner.RunAfterUpdateTriggers(
            string path, TriggerManager.IUpdatedItems updatedItems)
        {
            RepositoryInfo repInfo;
            if (!TriggerManager.TryGetServerFromPath(path, out repInfo))
                return;

            TriggerManager.RunAfterUpdateTriggers(repInfo, path, updatedItems, -1L, -1L);
        }
    }
}
