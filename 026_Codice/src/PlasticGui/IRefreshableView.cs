/*
 * Contract for any view that can refresh itself with no arguments.
 */
namespace PlasticGui
{
    public interface IRefreshableView
    {
        void Refresh();
    }
}
