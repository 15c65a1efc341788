/*
 * Carries the outcome of a merge-to operation. It holds the core MergeToResult plus, for each
 * mount, the changesets that were created and the merges still needed before a merge-to can
 * finish. Both lists start empty.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    public class ClientMergeToResult
    {
        public MergeToResult MergeToResult;
        public List<CreatedCsInfo> CreatedCsets
            = new List<CreatedCsInfo>();
        public List<MergeInfo> NeededMerges
            = new List<MergeInfo>();

        /// <summary>
        /// Describes a changeset created on a destination branch under a given mount. Its
        /// constructor is internal, so only this assembly creates instances.
        /// </summary>
        public class CreatedCsInfo
        {
            public readonly MountPointWithPath Mount;
            public readonly BranchInfo DestinationBranchInfo;
            public readonly long ChangesetId;

            internal CreatedCsInfo(
                MountPointWithPath mount,
                BranchInfo brInfo,
                long csId)
            {
                Mount = mount;
                DestinationBranchInfo = brInfo;
                ChangesetId = csId;
            }
        }

        /// <summary>
        /// Describes a merge that must still be done from a source changeset into a destination
        /// branch, under a given mount.
        /// </summary>
        public class MergeInfo
        {
            public readonly MountPointWithPath Mount;
            public readonly long SourceChangesetId;
            public readonly BranchInfo DestinationBranchInfo;

            public MergeInfo(
                MountPointWithPath mount,
                long srcCsetId,
                BranchInfo dstBrInfo)
            {
                Mount = mount;
                DestinationBranchInfo = dstBrInfo;
                SourceChangesetId = srcCsetId;
            }
        }
    }
}
