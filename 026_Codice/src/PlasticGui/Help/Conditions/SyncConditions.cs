/*
 * Builds the sync view's help conditions from recorded events: the count of sync-view-open events,
 * and whether any distributed-cloud-project event was recorded. Each condition goes through
 * SecureCondition, so a lookup that fails is simply left out.
 */
using System.Collections.Generic;

namespace PlasticGui.Help.Conditions
{
    public static class SyncConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add(
                "sync-open-count",
                () => events.GetEventCount("sync-view-open"),
                result);

            SecureCondition.Add(
                "distributed-cloud-project",
                () => events.GetEventCount("distributed-cloud-project") > 0,
                result);

            return result;
        }
    }
}
