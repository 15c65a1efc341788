/*
 * Link menu contract for going to a link's source or destination changeset and counting selected
 * links.
 */
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public interface ILinkMenuOperations
    {
        void GoToSourcechangeset();

        void GoToDestinationChangeset();

        int GetSelectedLinksCount();
    }
}
