/*
 * Contract with a single call that switches the Gluon window to its incoming changes view.
 */
namespace PlasticGui.Gluon
{
    public interface IGluonViewSwitcher
    {
        void ShowIncomingChangesView();
    }
}
