/*
 * Returns the search provider for a SearchType, standard or on disk.
 */
namespace Codice.Client.Common
{
    public interface ISearchProviderFactory
    {
        ISearchProvider GetSearchProvider(SearchType type);
    }
}
