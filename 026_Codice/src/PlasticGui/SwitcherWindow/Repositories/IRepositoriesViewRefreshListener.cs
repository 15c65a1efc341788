/*
 * Callback that is notified after the repositories view has refreshed.
 */
namespace PlasticGui.SwitcherWindow.Repositories
{
    public interface IRepositoriesViewRefreshListener
    {
        void OnViewRefreshed();
    }
}
