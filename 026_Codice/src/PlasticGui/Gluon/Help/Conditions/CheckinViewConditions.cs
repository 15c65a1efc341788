/*
 * Builds the list of named conditions that describe the check-in view's state for the help system.
 * The values come from the workspace status, the current filter text, the count of filtered items,
 * recorded help events and the status options. Most values are passed to SecureCondition.Add as
 * delegates rather than computed inline. The two filter conditions are computed immediately.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using PlasticGui.Help;
using PlasticGui.Help.Conditions;
using Condition = PlasticGui.Help.Condition;

namespace PlasticGui.Gluon.Help.Conditions
{
    public static class CheckinViewConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            WorkspaceStatusOptions options,
            string currentFilter,
            int viewFilterItemsCount)
        {
            List<Condition> result = new List<Condition>();

            AddConditionsFromStatusResult(status, result);

            // True only when the filter text is neither null nor empty.
            result.Add(new Condition("filter-enabled", !string.IsNullOrEmpty(currentFilter)));
            result.Add(new Condition("view-filter-items-count", viewFilterItemsCount));
            // Counts recorded checkin-done events, not the changes in the current status.
            SecureCondition.Add("pendingchanges-checkins-count", () => events.GetEventCount("checkin-done"), result);
            SecureCondition.Add("pendingchanges-option-checkouts", () => PendingChangesConditions.AreFindCheckoutOptionsApplied(options), result);
            SecureCondition.Add("pendingchanges-option-localchanges", () => PendingChangesConditions.AreFindLocalChangesOptionsApplied(options), result);

            return result;
        }

        static void AddConditionsFromStatusResult(
            WorkspaceStatusResult status,
            List<Condition> result)
        {
            // Without a status result, none of the count, moved, deleted, private or timing
            // conditions are added. The list then holds only the filter, event and option
            // conditions.
            if (status == null)
                return;

            SecureCondition.Add("view-items-count", () => status.Changes.Count, result);
            SecureCondition.Add("pendingchanges-with-locally-deleted-items", () => PendingChangesConditions.HasLocallyDeletedItem(status.Changes), result);
            SecureCondition.Add("pendingchanges-with-locally-moved-files", () => PendingChangesConditions.HasLocallyMovedFiles(status.Changes), result);
            SecureCondition.Add("pendingchanges-with-locally-moved-directories", () => PendingChangesConditions.HasLocallyMovedDirectories(status.Changes), result);
            SecureCondition.Add("pendingchanges-privates-count", () => PendingChangesConditions.GetPrivateItemsCount(status.Changes), result);
            SecureCondition.Add("pendingchanges-time", () => status.ExecutionTimes.Total, result);
            SecureCondition.Add("pendingchanges-moved-calculation-time", () => status.ExecutionTimes.ProcessingMoved, result);
        }
    }
}
