/*
 * String keys for help system events in the Plastic GUI, grouped by items, branch explorer,
 * pending changes, the list views, sync, code review and workspace kinds. Being const, each value
 * is compiled into its callers, so a change reaches other assemblies only after they are rebuilt.
 */
namespace PlasticGui.Help
{
    public static class PlasticHelpEventKeys
    {
        public const string ItemsRefresh = "items-refresh";
        public const string ItemsUpdate = "items-update";
        public const string ItemsCheckout = "items-checkout";

        public const string BrExOpen = "brex-open";
        public const string BrExContextMenu = "brex-context-menu";
        public const string BrExOnlyRelevant = "brex-only-relevant";
        public const string BrExFilterBranches = "brex-filter-branches";
        public const string BrExCustomColors = "brex-custom-colors";
        public const string BrExSearch = "brex-search";

        public const string PendingChangesOpen = "pendingchanges-open";
        public const string PendingChangesCheckin = "pendingchanges-checkin";

        /// <summary>
        /// One no-empty key per list view: branches, changesets, labels, attributes, shelves and
        /// code reviews.
        /// </summary>
        public const string BranchesNoEmpty = "branches-no-empty";

        public const string ChangesetsNoEmpty = "changesets-no-empty";

        public const string LabelsNoEmpty = "labels-no-empty";

        public const string AttributesNoEmpty = "attributes-no-empty";

        public const string ShelvesNoEmpty = "shelves-no-empty";

        public const string CodeReviewNoEmpty = "codereview-no-empty";

        public const string SyncViewOpen = "sync-view-open";
        /// <summary>
        /// Shares its value with ConditionKey.DistributedCloudProject.
        /// </summary>
        public const string DistributedCloudProject = "distributed-cloud-project";

        public const string CodeReviewNewComment = "codereview-new-comment";
        public const string CodeReviewApplyChange = "codereview-apply-change";

        public const string VisualStudioWorkspace = "workspace-visual-studio";
        public const string VisualStudioIgnoredRules = "workspace-ignored-visual-studio";

        /// <summary>
        /// Same value as ConditionKey.WorkspaceUnity, workspace-unity.
        /// </summary>
        public const string UnityWorkspace = "workspace-unity";
        public const string UnityIgnoredRules = "workspace-ignored-unity";
    }
}
