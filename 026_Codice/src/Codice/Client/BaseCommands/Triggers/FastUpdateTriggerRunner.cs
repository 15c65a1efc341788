/*
 * Forwards fast-update trigger calls to TriggerManager, passing the source and destination
 * changeset ids through unchanged. Each method first resolves the repository from the workspace
 * path. When TryGetServerFromPath fails, the method returns quietly and no trigger runs.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Triggers
{
    public class FastUpdateTriggerRunner : IFastUpdateTriggerRunner
    {
        void IFastUpdateTriggerRunner.RunBeforeUpdateTriggers(
            string path, long srcCsetId, long dstCsetId)
        {
            RepositoryInfo rep;

            if (!TriggerManager.TryGetServerFromPath(path, out rep))
                return;

            TriggerManager.RunBeforeUpdateTriggers(rep, path, srcCsetId, dstCsetId);
        }

        void IFastUpdateTriggerRunner.RunAfterUpdateTriggers(
            string path,
            TriggerManager.IUpdatedItems updatedItems,
            long srcCsetId, long dstCsetId)
        {
            RepositoryInfo rep;

            if (!TriggerManager.TryGetServerFromPath(path, out rep))
                return;

            TriggerManager.RunAfterUpdateTriggers(rep, path, updatedItems, srcCsetId, dstCsetId);
        }
    }
}
