/*
 * Chooses the context menu operations for a repository browser selection. An empty selection gets
 * none. A selection with directories allows only ShowHistory, and only when exactly one item is
 * selected. Otherwise a single file gets ShowHistory, DoubleClick and Decorate, and several files
 * get none.
 */
namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public static class BrowseRepositoryMenuUpdater
    {
        public static BrowseRepositoryMenuOperations GetAvailableMenuOperations(
            SelectedBrowseRepositoryGroupInfo info)
        {
            BrowseRepositoryMenuOperations availableMenuOperations =
                BrowseRepositoryMenuOperations.None;

            if (info.SelectedItemsCount == 0)
                return availableMenuOperations;

            // When the selection includes a directory, only one item can show its history;
            // Decorate and DoubleClick are never offered.
            if (info.IsDirectorySelection)
            {
                if (info.SelectedItemsCount == 1)
                    return BrowseRepositoryMenuOperations.ShowHistory;

                return availableMenuOperations;
            }

            if (info.SelectedItemsCount > 1)
                return availableMenuOperations;

            return
                BrowseRepositoryMenuOperations.ShowHistory |
                BrowseRepositoryMenuOperations.DoubleClick |
                BrowseRepositoryMenuOperations.Decorate;
        }
    }
}
