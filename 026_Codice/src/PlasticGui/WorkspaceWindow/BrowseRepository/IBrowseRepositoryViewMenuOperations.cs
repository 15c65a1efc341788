/*
 * Browse repository menu contract: selected group info plus save revision as, diff with previous
 * and show history actions.
 */
namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public interface IBrowseRepositoryViewMenuOperations
    {
        SelectedBrowseRepositoryGroupInfo GetSelectedBrowseRepositoryGroupInfo();

        void SaveRevisionAs();

        void DiffWithPrevious();

        void ShowHistory();
    }
}
