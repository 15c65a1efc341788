/*
 * Names under which views, dialogs and tables have their settings serialized; each value is its
 * constant name in PascalCase without the _NAME suffix. Seven values, such as BranchesView and
 * CheckinView, equal the text of the ViewType member of the same name.
 */
namespace PlasticGui
{
    public static class SettingSerializationName
    {
        public const string BRANCHES_VIEW_NAME = "BranchesView";
        public const string BRANCH_EXPLORER_VIEW_NAME = "BranchExplorerView";
        public const string BROWSE_REPOSITORY_SPLIT_VIEW_NAME = "BrowseRepositorySplitView";
        public const string CHANGESETS_VIEW_NAME = "ChangesetsView";
        public const string CREATE_BRANCH_DIALOG_NAME = "CreateBranchDialog";
        public const string CHECKIN_VIEW_NAME = "CheckinView";
        public const string DIFF_TOOLS_TABLE_NAME = "DiffToolsTable";
        public const string ITEMS_SPLIT_VIEW_NAME = "ItemsSplitView";
        public const string LABELS_VIEW_NAME = "LabelsView";
        public const string MERGE_TOOLS_TABLE_NAME = "MergeToolsTable";
        public const string PENDING_CHANGES_VIEW_NAME = "PendingChangesView";
        public const string WORKSPACE_EXPLORER_VIEW_NAME = "WorkspaceExplorerView";
    }
}
