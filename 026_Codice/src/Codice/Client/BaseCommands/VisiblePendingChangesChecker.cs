/*
 * Answers whether a workspace has pending changes by turning four flags into status options and
 * asking BaseCommandsImpl.HasChanges, with default moved-matching options.
 */
using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public static class VisiblePendingChangesChecker
    {
        public static bool HasPendingChanges(WorkspaceInfo wkInfo, bool includeChanged,
            bool includeDeleted, bool includeManuallyMoved, bool includeHidden)
        {
            WorkspaceStatusOptions options = GetStatusOptions(
                includeChanged, includeDeleted, includeManuallyMoved, includeHidden);

            IBaseCommands baseCommands = new BaseCommandsImpl();
            return baseCommands.HasChanges(wkInfo, options, new MovedMatchingOptions());
        }

        static WorkspaceStatusOptions GetStatusOptions(bool includeChanged,
            bool includeDeleted, bool includeManuallyMoved, bool includeHidden)
        {
            WorkspaceStatusOptions options = WorkspaceStatusOptions.None;
            // FindAllControlledChanges is always set, and each true flag adds an option on top, so
            // all-false input still searches controlled changes.
            options |= WorkspaceStatusOptions.FindAllControlledChanges;

            if (includeChanged)
                options |= WorkspaceStatusOptions.FindChanged;

            if (includeDeleted)
                options |= WorkspaceStatusOptions.FindLocallyDeleted;

            if (includeManuallyMoved)
                options |= WorkspaceStatusOptions.FindLocallyDeleted;

            if (includeHidden)
                options |= WorkspaceStatusOptions.ShowHiddenChanges;
            return options;
        }
    }
}
