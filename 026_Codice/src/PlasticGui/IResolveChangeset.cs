/*
 * Contract for changeset lookup: one ChangesetInfo by repository and id, resolution of a list of
 * ids when needed, and Clear.
 */
using Codice.CM.Common;
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IResolveChangeset
    {
        ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, long csetId);

        void ResolveChangesetsIfNeeded(
            RepositorySpec repSpec,
            List<long> csetIds);

        void Clear();
    }
}
