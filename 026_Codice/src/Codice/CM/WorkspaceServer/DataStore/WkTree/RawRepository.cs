/*
 * Immutable pairing of a repository id with its repository spec.
 */
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public struct RawRepository
    {
        public readonly RepId Id;
        public readonly RepositorySpec Spec;

        public RawRepository(RepId id, RepositorySpec spec)
        {
            Id = id;
            Spec = spec;
        }
    }
}
