/*
 * Exposes only one member, which clears a tree node finder's cache.
 */
namespace Codice.Client.Common
{
    public interface ICachedTreeNodeFinder
    {
        void ClearCache();
    }
}
