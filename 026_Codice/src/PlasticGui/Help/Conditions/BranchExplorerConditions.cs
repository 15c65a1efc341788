/*
 * Builds the list of named help conditions for the branch explorer from three sources: the current
 * filter and timing settings, the calculated explorer tree, and the counts and last timestamps of
 * recorded GUI help events. Get creates the list and registers the settings values first. It then
 * passes the same list to AddConditionsFromResult and AddConditionsFromEvents, which append to it.
 * Every entry is registered through SecureCondition.Add with a name and a delegate that produces
 * the value.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;

namespace PlasticGui.Help.Conditions
{
    public static class BranchExplorerConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            BrExTree brExTree,
            DateTime filterDateTime,
            int brExCalculationTime,
            bool bOnlyRelevantsOptionEnabled,
            IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add("brex-filter-datetime",
                () => filterDateTime, result);

            SecureCondition.Add("brex-time",
                () => brExCalculationTime, result);

            SecureCondition.Add("brex-only-relevants-option-enabled",
                () => bOnlyRelevantsOptionEnabled, result);
            
            AddConditionsFromResult(
                brExTree, result, api);

            AddConditionsFromEvents(
                events, result);

            return result;
        }

        static void AddConditionsFromResult(
            BrExTree brExTree, List<Condition> result,
            IPlasticAPI api)
        {
            // The branch explorer has no workspace, so null is passed for the workspace info, and
            // the repository spec comes from the tree's main repository info.
            SecureCondition.Add("repository-empty",
                () => IsEmptyRepositoryCondition.Evaluate(
                    null,
                    brExTree.GetMainRepInfo().GetRepSpec(),
                    api), result);

            // True only when the tree holds zero changesets, for example when the date filter
            // excludes every changeset.
            SecureCondition.Add("brex-no-data-found",
                () => brExTree.GetChangesetCount() == 0, result);

            // Uses the same tree as the other conditions, so it counts non-relevant changesets of
            // whatever the explorer last calculated.
            SecureCondition.Add("brex-nonrelevant-count",
                () => NonRelevantChangesetCount(brExTree), result);

            // The branch collection's Count is cast to int so the condition value has the same
            // type as the other count conditions.
            SecureCondition.Add("brex-branches-count",
                () => (int)brExTree.GetBranches().Count, result);
        }

        /// <summary>
        /// Several condition names differ from the event names they read: "brex-contexmenu-count"
        /// reads "brex-context-menu". Renaming either string breaks the match between the condition
        /// and its recorded events.
        /// </summary>
        static void AddConditionsFromEvents(
            GuiHelpEvents events, List<Condition> result)
        {
            SecureCondition.Add("brex-open-count",
                () => events.GetEventCount("brex-open"), result);

            SecureCondition.Add("brex-contexmenu-count",
                () => events.GetEventCount("brex-context-menu"), result);

            SecureCondition.Add("brex-contexmenu-last",
                () => events.GetEventLastTimestamp("brex-context-menu"),
                result);

            SecureCondition.Add("brex-onlyrelevant-count",
                () => events.GetEventCount("brex-only-relevant"), result);

            SecureCondition.Add("brex-onlyrelevant-last",
                () => events.GetEventLastTimestamp("brex-only-relevant"),
                result);

            SecureCondition.Add("brex-search-count",
                () => events.GetEventCount("brex-search"), result);

            SecureCondition.Add("brex-search-last",
                () => events.GetEventLastTimestamp("brex-search"),
                result);

            SecureCondition.Add("brex-filterbranches-count",
                () => events.GetEventCount("brex-filter-branches"), result);

            SecureCondition.Add("brex-filterbranches-last",
                () => events.GetEventLastTimestamp("brex-filter-branches"),
                result);

            SecureCondition.Add("brex-customcolors-count",
                () => events.GetEventCount("brex-custom-colors"), result);
        }

        /// <summary>
        /// Counts the changesets whose IsRelevant flag is false. For 10 changesets with 3 relevant,
        /// the result is 7. The date ordering of the sequence does not affect the count.
        /// </summary>
        static int NonRelevantChangesetCount(BrExTree brExTree)
        {
            return brExTree
                .GetChangesetsSortedByDate()
                .Where(cset => !cset.IsRelevant)
                .Count();
        }
    }
}
