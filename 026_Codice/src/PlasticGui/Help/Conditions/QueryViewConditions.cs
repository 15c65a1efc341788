/*
 * Builds the help conditions for a query-based view: item count, filter state, and whether the
 * current query differs from the stored default for this view type.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticGui.Help.Conditions
{
    public static class QueryViewConditions
    {
        public static List<Condition> Get(
            WorkspaceInfo workspaceInfo,
            ViewType viewType,
            int itemsCount,
            string currentFilter,
            string currentQuery)
        {
            List<Condition> result = new List<Condition>();

            result.Add(new Condition(
                "view-items-count", itemsCount));

            result.Add(new Condition(
                "filter-enabled",
                !string.IsNullOrEmpty(currentFilter)));

            // Compares the strings by value, so any difference from the stored default, even
            // whitespace, makes the query count as custom.
            SecureCondition.Add(
                "custom-query",
                () => ViewQueryStorer.Get(workspaceInfo).GetDefaultQuery(viewType) != currentQuery,
                result);

            return result;
        }
    }
}
