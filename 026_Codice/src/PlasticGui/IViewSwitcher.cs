/*
 * Contract for moving between main views, asking whether incoming changes is shown, disabling the
 * merge view and closing incoming changes.
 */
namespace PlasticGui
{
    public interface IViewSwitcher
    {
        void ShowPendingChanges();
        void ShowSyncView(string syncViewToSelect);
        void ShowBranchExplorerView();

        bool IsIncomingChangesView();

        void DisableMergeView();
        void CloseIncomingChangesView();
    }
}
