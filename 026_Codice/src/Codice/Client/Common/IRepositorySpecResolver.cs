/*
 * Resolves a repository spec to its full RepositoryInfo with a single lookup.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public interface IRepositorySpecResolver
    {
        RepositoryInfo GetRepInfo(RepositorySpec serverSpec);
    }
}
