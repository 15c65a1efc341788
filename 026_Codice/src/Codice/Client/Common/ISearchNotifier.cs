/*
 * Callback a search uses to pass back each result and to ask whether it was cancelled.
 */
namespace Codice.Client.Common
{
    public interface ISearchNotifier
    {
        bool IsCancelled();
        void NotifySearchResult(SearchResult searchResult);
    }
}
