/*
 * Chooses which search provider the factory returns: standard or on disk.
 */
namespace Codice.Client.Common
{
    public enum SearchType
    {
        Standard,
        SearchOnDisk
    }
}
