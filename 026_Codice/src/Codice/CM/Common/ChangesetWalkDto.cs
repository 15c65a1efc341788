/*
 * Two plain data carriers: the changesets and merge links a walk produces, and the walk's options,
 * where SkipUnlinkedCsets defaults to true.
 */
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class ChangesetWalkResult
    {
        public List<ChangesetInfo> Changesets;
        public List<MergeLink> Merges;
    }

    public class ChangesetWalkOptions
    {
        public List<long> AlreadyMappedCsetIds;
        public List<long> ForcedBranchIds;
        public bool SkipUnlinkedCsets = true;
    }
}
