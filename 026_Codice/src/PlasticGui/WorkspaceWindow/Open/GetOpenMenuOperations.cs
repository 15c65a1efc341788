/*
 * Decides which open-related menu entries each view offers for its current selection. Views that
 * can open files from disk use Get, which adds OpenInExplorer for a single item and withholds the
 * open entries for deleted items. Diff, history and browse-repository views use
 * GetWithoutOpenInExplorerOption, which offers Open, OpenWith and OpenWithCustom or nothing.
 */
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;

using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static class GetOpenMenuOperations
    {
        public static OpenMenuOperations ForPendingChangesView(
            SelectedChangesGroupInfo info)
        {
            return Get(
                info.SelectedCount, info.IsAnyDeletedSelected);
        }

        public static OpenMenuOperations ForItemsView(
            SelectedPathsGroupInfo info)
        {
            return Get(
                info.SelectedCount, false);
        }

        public static OpenMenuOperations ForDiffView(
            SelectedDiffsGroupInfo info)
        {
            return GetWithoutOpenInExplorerOption(
                info.SelectedItemsCount, info.AllowOpenSelection);
        }

        public static OpenMenuOperations ForSearchResultsDialog(
            SelectedSearchResultsInfo info)
        {
            return Get(
                info.SelectedCount, false);
        }

        public static OpenMenuOperations ForExplorerView(
            SelectedPathsGroupInfo info)
        {
            return Get(
                info.SelectedCount, false);
        }

        public static OpenMenuOperations ForHistoryView(
            SelectedHistoryGroupInfo info)
        {
            return GetWithoutOpenInExplorerOption(
                info.SelectedRevisionsCount, info.IsHistoryRevisionSelection);
        }

        public static OpenMenuOperations ForBrowseRepositoryView(
            SelectedBrowseRepositoryGroupInfo info)
        {
            // Directory selections get no open entries in the repository browser.
            return GetWithoutOpenInExplorerOption(
                info.SelectedItemsCount, !info.IsDirectorySelection);
        }

        static OpenMenuOperations Get(
            int selectedCount,
            bool isDeleted)
        {
            // An empty selection yields None before any flag is added.
            if (selectedCount == 0)
                return OpenMenuOperations.None;

            OpenMenuOperations result = OpenMenuOperations.None;

            if (selectedCount == 1)
                result = result | OpenMenuOperations.OpenInExplorer;

            // A deleted selection keeps only OpenInExplorer, and only if exactly one item is
            // selected. Several deleted items give None.
            if (isDeleted)
                return result;

            // Example: 3 selected and not deleted give Open, OpenWith and OpenWithCustom without
            // OpenInExplorer. 1 selected gives all four.
            result = result | OpenMenuOperations.Open;
            result = result | OpenMenuOperations.OpenWith;
            result = result | OpenMenuOperations.OpenWithCustom;

            return result;
        }

        static OpenMenuOperations GetWithoutOpenInExplorerOption(
            int selectedCount,
            bool allowOpenSelection)
        {
            // Either an empty selection or a view that disallows opening gives None.
            if (selectedCount == 0 || !allowOpenSelection)
                return OpenMenuOperations.None;

            return
                OpenMenuOperations.Open |
                OpenMenuOperations.OpenWith |
                OpenMenuOperations.OpenWithCustom;
        }
    }
}
