/*
 * Adds a repository spec to the base spec for objects scoped to a repository.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RepObjectSpec : ObjectSpec
    {
        public RepositorySpec repSpec;
    }
}
