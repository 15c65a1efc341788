/*
 * Selection facts that BrowseRepositoryMenuUpdater uses to choose menu operations.
 */
namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class SelectedBrowseRepositoryGroupInfo
    {
        public bool IsDirectorySelection;
        public int SelectedItemsCount;
    }
}
