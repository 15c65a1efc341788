/*
 * Maps each requested switch entry to the repository rule of a workspace selector that names the
 * same repository, and returns a table from that rule's name to the entry's switch rule text.
 * Matching and validation run per entry, so the first entry that fails stops the whole call with a
 * CmClientException.
 */
using System;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.SelectorSwitcher
{
    public static class SwitchRulesCreator
    {
        public static Hashtable CreateRules (
            WorkspaceSelector selector,
            SwitchToSelectorEntry[] entries)
        {
            Hashtable result = new Hashtable ();

            foreach (SwitchToSelectorEntry entry in entries)
            {
                RepositorySelector repSelector =
                    FindSelectorEntryForRepository (
                        entry.repInfo,
                        selector.Selectors);

                CheckValidRule (repSelector, selector, entry);

                string switchRule = entry.GetSwitchRule();
                // When two entries resolve to the same rule, the later entry's text replaces the
                // earlier one.
                if (result.ContainsKey (repSelector.name))
                    result [repSelector.name] = switchRule;
                else
                    result.Add (repSelector.name, switchRule);
            }

            return result;
        }

        static void CheckValidRule (
            RepositorySelector rule,
            WorkspaceSelector selector,
            SwitchToSelectorEntry entry)
        {
            // With no matching rule, a selector holding a single rule gets its own message and any
            // other selector gets the general one.
            if (rule == null)
            {
                if (selector.Selectors.Length == 1)
                {
                    throw new CmClientException (
                        "SWITCH_SELECTOR_ERROR_NO_REP_FOUND_ONLY_ONE_RULE",
                        entry.repInfo.GetRepSpec().ToString());
                }

                throw new CmClientException (
                    "SWITCH_SELECTOR_ERROR_NO_REP_FOUND",
                    entry.repInfo.GetRepSpec().ToString());
            }

            // Rules holding more than one item selector are rejected.
            if (rule.items.Length > 1)
            {
                throw new CmClientException (
                    "SWITCH_SELECTOR_ERROR_MULTIPLE_PATHS_IN_RULE",
                    entry.repInfo.GetRepSpec().ToString());
            }
        }

        static RepositorySelector FindSelectorEntryForRepository(
            RepositoryInfo repInfo,
            RepositorySelector[] selectorEntries )
        {
            string defaultServer = ClientConfig.Get().GetDefaultServer();
            string repSpec = repInfo.GetRepSpec().ToString();

            foreach (RepositorySelector selectorEntry in selectorEntries)
            {
                string selectorEntryRepName = selectorEntry.name;

                // A rule name without '@' is qualified with the client's default server before
                // comparing, and with no default server such a rule never matches. Example: rule
                // code with default server srv:8087 matches only a repository spec whose text is
                // code@srv:8087.
                if (!selectorEntryRepName.Contains("@"))
                {
                    if (String.IsNullOrEmpty(defaultServer))
                        continue;

                    selectorEntryRepName = selectorEntryRepName + "@" +
                        defaultServer;
                }

                if (selectorEntryRepName == repSpec)
                    return selectorEntry;
            }

            // Null when no rule matches; CheckValidRule turns this into an error.
            return null;
        }
    }
}
