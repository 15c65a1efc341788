/*
 * Starts a search for a pattern and hands over the notifier for results and cancellation checks.
 */
namespace Codice.Client.Common
{
    public interface ISearchProvider
    {
        void StartSearch(
            string searchPattern,
            ISearchNotifier searchNotifier);
    }
}
