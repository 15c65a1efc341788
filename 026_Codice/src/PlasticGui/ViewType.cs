/*
 * Identifies each view or window, as passed to IRefreshView.ForType and
 * IWorkspaceWindow.RefreshView. None is first, so a default ViewType is None, and the other values
 * follow declaration order.
 */
namespace PlasticGui
{
    public enum ViewType
    {
        None,
        ChangesetsView,
        AttributesView,
        ReviewsView,
        HomeView,
        BranchesView,
        BranchExplorerView,
        HistoryView,
        AnnotateView,
        ItemsView,
        LabelsView,
        PendingChangesView,
        RepositoriesView,
        ShelvesView,
        LocksView,
        BrowseRepositoryView,
        WorkspacesView,
        CloudView,
        SyncView,
        MergeView,
        CodeReviewWindow,
        LinkedTasksView,
        DiffWindow,
        MethodHistoryView,
        WorkspaceExplorerView,
        WorkspaceConfigurationView,
        CheckinView,
        IncomingChangesView,
        SearchView,
        UndeleteView,
    }
}
