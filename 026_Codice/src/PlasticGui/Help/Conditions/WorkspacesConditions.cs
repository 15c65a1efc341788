/*
 * Builds the workspaces view's two help conditions from values the caller passes in: the item
 * count, and whether filter text is set.
 */
using System.Collections.Generic;

namespace PlasticGui.Help.Conditions
{
    public static class WorkspacesConditions
    {
        public static List<Condition> Get(
            int itemsCount,
            string currentFilter)
        {
            return new List<Condition>
            {
                new Condition("view-items-count", itemsCount),
                new Condition("filter-enabled", !string.IsNullOrEmpty(currentFilter))
            };
        }
    }
}
