/*
 * Builds the help conditions for the workspace explorer: workspace kind and emptiness, repository
 * emptiness, lock rules, counts and last times of explorer events, and, when available, counts of
 * out-of-date items. Workspace and repository values are passed as delegates to
 * SecureCondition.Add, while event values are read immediately from GuiHelpEvents. The out-of-date
 * calculation runs last and may be skipped, so the final two conditions are optional.
 */
using System.Collections.Generic;

using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using PlasticGui.Help;
using PlasticGui.Help.Conditions;
using Condition = PlasticGui.Help.Condition;

namespace PlasticGui.Gluon.Help.Conditions
{
    public static class WorkspaceExplorerConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add("workspace-gluon",
                () => api.IsGluonWorkspace(wkInfo), result);

            SecureCondition.Add("workspace-empty",
                () => IsEmptyWorkspaceCondition.Evaluate(wkInfo.ClientPath), result);

            SecureCondition.Add("repository-empty",
                () => IsEmptyRepositoryCondition.Evaluate(wkInfo, api.GetRepositorySpec(wkInfo), api), result);

            // In explorer, how many times a context menu option has been called
            result.Add(new Condition(
                "gluon-wkexpl-contexmenu-count",
                events.GetEventCount("explorer-context-menu")));

            // In explorer, last time a context menu option has been called
            result.Add(new Condition(
                "gluon-wkexpl-contexmenu-last",
                events.GetEventLastTimestamp("explorer-context-menu")));

            // In explorer, how many times something has been searched
            result.Add(new Condition(
                "gluon-wkexpl-search-count",
                events.GetEventCount("explorer-search")));

            // In explorer, last time something has been searched
            result.Add(new Condition(
                "gluon-wkexpl-search-last",
                events.GetEventLastTimestamp("explorer-search")));

            // In explorer, times a 'history' link has been clicked
            result.Add(new Condition(
                "history-items-clicked-count",
                events.GetEventCount("explorer-history")));

            // In explorer, times a checkout has been made
            result.Add(new Condition(
                "wkexpl-checkouts-count",
                events.GetEventCount("explorer-checkout")));

            SecureCondition.Add("lockrules",
                () =>
                {
                    RepositorySpec repSpec = api.GetRepositorySpec(wkInfo);
                    return HasLockRulesCondition.Evaluate(repSpec, api);
                },
                result);

            // Called directly rather than through SecureCondition, so an exception from the
            // calculation leaves Get without returning a list.
            OutOfDateItems outOfDateItems = OutOfDateItemsForGuiHelp.Calculate(wkInfo, api);
            // A null result means the calculation was skipped, so the download conditions are left
            // out.
            if (outOfDateItems == null)
                return result;

            int addedFilesToDownload = 0;
            int changedItems = 0;

            // Sums over every mount. With Added counts of 0 and 3 and Changed counts of 2 and 1,
            // new-files-to-download is true and the out-of-date count is 3.
            foreach (OutOfDateItemsByMount outOfDateItemsByMount in outOfDateItems.GetOutOfDateItemsByMountList())
            {
                addedFilesToDownload += outOfDateItemsByMount.Added.Count;
                changedItems += outOfDateItemsByMount.Changed.Count;
            }

            // Only whether any added file exists is kept, not how many there are.
            result.Add(new Condition("new-files-to-download", addedFilesToDownload > 0));
            result.Add(new Condition("gluon-ouf-of-date-items-count", changedItems));

            return result;
        }
    }
}
