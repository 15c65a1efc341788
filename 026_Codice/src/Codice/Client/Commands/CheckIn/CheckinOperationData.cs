/*
 * Bundles the inputs of one check-in: workspace, mount, repository, branch, tree of changes,
 * comment, parent changeset, time, pending merge links and workspace base path.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands.Tree;

namespace Codice.Client.Commands.CheckIn
{
    public class CheckinOperationData
    {
        public WorkspaceInfo WkInfo;
        public MountPointWithPath Mount;
        public RepositoryInfo RepInfo;
        public BranchInfo Branch;
        public TreeChangedNode ChangedTree;
        public string Comment;
        public long ParentChangesetId = -1;
        public ulong UtcTimeTicks = 0;
        public bool bIsFullWorkspaceCheckin;
        public PendingMergeLink[] PendingMergeLinks;
        public string WorkspaceBasePath;

        /// <summary>
        /// Returns -1 when no branch is set rather than failing.
        /// </summary>
        public long BrId
        {
            get
            {
                return Branch != null ? Branch.Id : -1;
            }
        }
    }
}
