/*
 * Hooks to run triggers before and after updating a path between two changesets.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Triggers
{
    public interface IFastUpdateTriggerRunner
    {
        void RunBeforeUpdateTriggers(string path, long srcCsetId, long dstCsetId);
        void RunAfterUpdateTriggers(string path, TriggerManager.IUpdatedItems updatedItems, long srcCsetId, long dstCsetId);
    }
}
