/*
 * Builds the two plain conditions for the repositories view, the item count and whether a
 * non-empty filter is set, without SecureCondition.
 */
using System.Collections.Generic;

namespace PlasticGui.Help.Conditions
{
    public static class RepositoriesConditions
    {
        public static List<Condition> Get(
            int itemsCount, string currentFilter)
        {
            return new List<Condition>()
            {
                new Condition("view-items-count", itemsCount),
                new Condition(
                    "filter-enabled",
                    !string.IsNullOrEmpty(currentFilter))
            };
        }
    }
}
