/*
 * Names help actions, grouped by area: pending changes, branch explorer, merge, lock rules, ignore
 * files, query views, new version download, locks and Gluon. Members take implicit values from
 * zero upward in declaration order, so inserting one shifts the value of every member after it.
 */
namespace PlasticGui.Help.Actions
{
    public enum HelpAction
    {
        UpdateWorkspace,
        PendingChangesOpenOptions,
        PendingChangesRemoveFilter,
        PendingChangesLaunchInProgressMerge,
        PendingChangesUndoChanges,

        BrExOnlyRelevant,
        BrExShowOptions,
        BrExShowLegend,
        BrExShowKeyboardShortcuts,

        MergeProcessAllMerges,
        MergeExplainMerge,
        MergeCloseView,

        OpenConfigureLockRulesPage,

        IgnoreConfCreateUnity,
        IgnoreConfCreateVisualStudio,

        QueryViewClickAdvanced,

        DownloadNewVersion,

        OpenLocksView,

        GluonUpdateWorkspace,
        GluonSwitchWorkspace,
        GluonConfigure,
        GluonConfigSearch
    }
}
