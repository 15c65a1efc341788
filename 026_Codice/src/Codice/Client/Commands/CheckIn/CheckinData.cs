/*
 * GenerateCheckinData takes the workspace from the first path and asks its tree handler for the
 * changes tree of all paths and for the mount at "/". It then resolves that mount's repository,
 * working branch and loaded changeset, and collects its pending merge links. ClientPathResolver
 * later turns each changed node into a client path under the workspace path.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands.CheckIn
{
    /// <summary>
    /// What a checkin of some workspace paths sends: the changes tree of those paths, the
    /// workspace, mount, repository and branch it goes to, and the changeset it starts from.
    /// </summary>
    public class CheckinData
    {
        public WorkspaceInfo WkInfo;
        public MountPointWithPath Mount;
        public RepositoryInfo RepInfo;
        public BranchInfo WorkingBranch;
        /// <summary>
        /// Stays -1 until GenerateCheckinData sets it.
        /// </summary>
        public long LoadedChangesetId = -1;
        public TreeChangedNode ChangedTree;
        public ICheckinChangedPathResolver ChangedPathResolver;
        public PendingMergeLink[] PendingMergeLinks;
        public string WorkspaceBasePath;
        public bool IsFullCheckin;
        public bool IsDiscarded;
        public bool IsCommited;
        public TreeChangedNode XlinkNode;
        /// <summary>
        /// Starts empty, so a new instance never has null Children.
        /// </summary>
        public List<CheckinData> Children = new List<CheckinData>();

        public static WorkspaceInfo TryToGetWorkspaceFromPath(string path)
        {
            // Returns the handler's answer unchanged, with no null check.
            return CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);
        }

        /// <summary>
        /// The changes under the given paths, recursively, for the mount of the workspace root.
        /// A checkin of the workspace root path is a full checkin.
        /// </summary>
        public static CheckinData GenerateCheckinData(CheckinParams checkinParams)
        {
            // paths must hold at least one path, and all of them must belong to the workspace of
            // the first.
            WorkspaceInfo wkInfo = TryToGetWorkspaceFromPath(checkinParams.paths[0]);
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            CheckinData result = new CheckinData();
            result.WkInfo = wkInfo;
            result.WorkspaceBasePath = wkInfo.ClientPath;

            List<ItemError> ignoredErrors;
            // The item errors reported by the handler are discarded.
            result.ChangedTree = treeHandler.GetChangesTreeForPaths(
                wkInfo, checkinParams.paths, true, false, out ignoredErrors);

            // Always the root mount at "/", whatever paths were given.
            result.Mount = treeHandler.GetMountPointFromCmPath(
                wkInfo, "/");
            result.RepInfo = RepositorySpecResolverProvider.Get().GetRepInfo(
                result.Mount.RepSpec);
            result.WorkingBranch = treeHandler.GetWorkingBranch(wkInfo, result.Mount);
            result.LoadedChangesetId = treeHandler
                .GetLoadedChangeset(wkInfo, result.Mount);
            result.PendingMergeLinks = CmConnection.Get().GetOperationsHandler()
                .GetPendingMergesToCheckin(wkInfo, result.Mount.Mount);
            // Example: with ClientPath "c:\wk" and paths ["c:\wk\src", "c:\wk"], the second path
            // matches, so this is a full checkin.
            result.IsFullCheckin = IsWorkspaceRoot(wkInfo, checkinParams.paths);
            result.ChangedPathResolver = new ClientPathResolver(wkInfo.ClientPath);

            return result;
        }

        static bool IsWorkspaceRoot(WorkspaceInfo wkInfo, string[] paths)
        {
            foreach (string path in paths)
            {
                if (PathHelper.IsSamePath(path, wkInfo.ClientPath))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the workspace path so each changed node can resolve its client path against it.
        /// </summary>
        class ClientPathResolver : ICheckinChangedPathResolver
        {
            internal ClientPathResolver(string wkPath)
            {
                mWkPath = wkPath;
            }

            public string GetClientPath(TreeChangedNode chg)
            {
                return chg.GetClientPath(mWkPath);
            }

            readonly string mWkPath;
        }
    }
}
