/*
 * String keys for help system conditions, grouped by the view or feature they describe: workspace,
 * pending changes, branch explorer, edition, merge, incoming changes, sync, code review, Unity and
 * Visual Studio setups, query views and Gluon. Only the string value exists at run time, so
 * renaming a constant keeps the key, while editing a value changes it. Being const, each value is
 * copied into every compiled caller, so a changed value reaches other assemblies only after they
 * are rebuilt.
 */
namespace PlasticGui.Help
{
    public static class ConditionKey
    {
        /// <summary>
        /// Workspace and repository state keys.
        /// </summary>
        public const string WorkspaceEmpty = "workspace-empty";
        public const string RepositoryEmpty = "repository-empty";
        public const string WorkspaceControlledContent = "workspace-controlled-content";
        public const string WorkingOnChangeset = "working-on-changeset";
        /// <summary>
        /// The value orders its words differently from the constant name, so search by the value
        /// when tracing where it is read.
        /// </summary>
        public const string IsWorkspaceUpdatedFromItemsView = "workspace-is-updated-from-items-view";

        /// <summary>
        /// Pending changes keys, each value starting with pendingchanges-.
        /// </summary>
        public const string PendingChangesCheckinsCount = "pendingchanges-checkins-count";
        public const string PendingChangesOptionCheckouts = "pendingchanges-option-checkouts";
        public const string PendingChangesOptionLocalChanges = "pendingchanges-option-localchanges";
        public const string PendingChangesWithDotPrivates = "pendingchanges-with-dotprivates";
        public const string PendingChangesWithLocallyDeletedItems = "pendingchanges-with-locally-deleted-items";
        public const string PendingChangesWithLocallyMovedFiles = "pendingchanges-with-locally-moved-files";
        public const string PendingChangesWithLocallyMovedDirectories = "pendingchanges-with-locally-moved-directories";
        public const string PendingChangesPrivatesCount = "pendingchanges-privates-count";
        public const string PendingChangesTime = "pendingchanges-time";
        public const string PendingChangesMovedCalculationTime = "pendingchanges-moved-calculation-time";
        public const string PendingChangesMergeInProgress = "pendingchanges-merge-in-progress";

        /// <summary>
        /// Branch explorer keys, each starting with brex-; several come as Count and Last pairs
        /// sharing a stem, such as BrExSearchCount and BrExSearchLast.
        /// </summary>
        public const string BrExNoDataFound = "brex-no-data-found";
        public const string BrExTime = "brex-time";
        public const string BrExOnlyRelevantsOptionEnabled = "brex-only-relevants-option-enabled";
        public const string BrExFilterDateTime = "brex-filter-datetime";
        public const string BrExContextMenuCount = "brex-contexmenu-count";
        public const string BrExContextMenuLast = "brex-contexmenu-last";
        public const string BrExOnlyRelevantCount = "brex-onlyrelevant-count";
        public const string BrExOnlyRelevantLast = "brex-onlyrelevant-last";
        public const string BrExNonRelevantCount = "brex-nonrelevant-count";
        public const string BrExFilterBranchesCount = "brex-filterbranches-count";
        public const string BrExFilterBranchesLast = "brex-filterbranches-last";
        public const string BrExBranchesCount = "brex-branches-count";
        public const string BrExCustomColorsCount = "brex-customcolors-count";
        public const string BrExSearchCount = "brex-search-count";
        public const string BrExSearchLast = "brex-search-last";
        public const string BrExOpenCount = "brex-open-count";

        /// <summary>
        /// Edition and cloud organization keys.
        /// </summary>
        public const string TeamEnterpriseEdition = "team-enterprise-edition";
        public const string CloudOrganizationName = "cloud-organization-name";
        public const string CloudEdition = "cloud-edition";

        /// <summary>
        /// Merge keys; the values of MergeHasFinished and MergeServerSide read merge-finished and
        /// server-side-merge, worded differently from their names.
        /// </summary>
        public const string MergeConflictsCount = "merge-conflicts-count";
        public const string MergeDirectoryConflictsCount = "merge-directory-conflicts-count";
        public const string RecursiveMerge = "recursive-merge";
        public const string MergeHasFinished = "merge-finished";
        public const string MergeServerSide = "server-side-merge";
        public const string ExplainMergeAvailable = "explain-merge-available";

        /// <summary>
        /// Keys for where incoming changes come from, update or checkin, and whether the merge is
        /// an incoming one.
        /// </summary>
        public const string IncomingChangesFromUpdate = "incoming-changes-from-update";
        public const string IncomingChangesFromCheckin = "incoming-changes-from-checkin";
        public const string IsIncomingMerge = "is-incoming-merge";

        /// <summary>
        /// Sync keys; DistributedCloudProject has the same value as
        /// PlasticHelpEventKeys.DistributedCloudProject, so the two strings are identical at run
        /// time.
        /// </summary>
        public const string SyncViewOpenCount = "sync-open-count";
        public const string DistributedCloudProject = "distributed-cloud-project";

        /// <summary>
        /// Keys for merge links and merged items; the value of
        /// PendingChangesAllMergeChangesRequiredError has no error word in it.
        /// </summary>
        public const string PendingMergeLinks = "pending-merge-links";
        public const string PendingChangesWithMergedItems = "pendingchanges-with-merged-items";
        public const string PendingChangesAllMergeChangesRequiredError = "pendingchanges-allmergechanges-required";
        public const string MergeOnSingleBranch = "merge-on-singlebranch";

        /// <summary>
        /// Code review keys; IsReviewer is the only one without the codereview- prefix.
        /// </summary>
        public const string CodeReviewNewCommentCount = "codereview-new-comment-count";
        public const string CodeReviewApplyChangeCount = "codereview-apply-change-count";
        public const string CodeReviewWithPendingComments = "codereview-with-pending-comments";
        public const string IsReviewer = "is-reviewer";

        /// <summary>
        /// Unity setup keys; WorkspaceUnity has the value workspace-unity, the same text as
        /// PlasticHelpEventKeys.UnityWorkspace.
        /// </summary>
        public const string WorkspaceUnity = "workspace-unity";
        public const string IgnoreRulesForUnity = "ignorerules-unity";
        public const string LockRules = "lockrules";

        /// <summary>
        /// Visual Studio counterparts of the Unity workspace and ignore-rules keys above.
        /// </summary>
        public const string WorkspaceVisualStudio = "workspace-visualstudio";
        public const string IgnoreRulesForVisualStudio = "ignorerules-visualstudio";

        /// <summary>
        /// Query view keys for item counts, custom queries, filtering and refresh.
        /// </summary>
        public const string ViewItemsCount = "view-items-count";
        public const string ViewFilterItemsCount = "view-filter-items-count";
        public const string CustomQuery = "custom-query";
        public const string FilterEnabled = "filter-enabled";
        public const string Refresh = "refresh";

        /// <summary>
        /// Gluon workspace explorer keys, again in Count and Last pairs for the context menu and
        /// search.
        /// </summary>
        public const string WorkspaceGluon = "workspace-gluon";
        public const string GluonWkExplContextMenuCount = "gluon-wkexpl-contexmenu-count";
        public const string GluonWkExplContextMenuLast = "gluon-wkexpl-contexmenu-last";
        public const string GluonWkExplSearchCount = "gluon-wkexpl-search-count";
        public const string GluonWkExplSearchLast = "gluon-wkexpl-search-last";

        public const string GluonOutOfDateItemsCount = "gluon-ouf-of-date-items-count";
        public const string GluonWorkspaceIsConfigured = "gluon-workspace-is-configured";

        /// <summary>
        /// Keys for new files to download, workspace explorer checkouts and history clicks, with no
        /// shared prefix.
        /// </summary>
        public const string NewFilesToDownload = "new-files-to-download";
        public const string WkExplCheckoutsCount = "wkexpl-checkouts-count";
        public const string HistoryItemsClickedCount = "history-items-clicked-count";
    }
}
