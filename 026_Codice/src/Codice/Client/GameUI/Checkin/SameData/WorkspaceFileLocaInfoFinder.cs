/*
 * Looks up the workspace's local file info for a changed node. It maps the node to its client path
 * under the workspace root and asks the workspace tree handler for that path, returning null when
 * the workspace has no node there.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin.SameData
{
    class WorkspaceFileLocaInfoFinder : IWorkspaceFileLocaInfoFinder
    {
        internal WorkspaceFileLocaInfoFinder(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            // The handler is fetched once at construction and reused for every lookup.
            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
        }

        public FileLocalInfo GetWkFileLocalInfo(TreeChangedNode chg)
        {
            string clientPath = chg.GetClientPath(mWkInfo.ClientPath);

            WorkspaceTreeNode wkChgInfo = mTreeHandler.GetWorkspaceTree(
                mWkInfo, clientPath, false);

            return wkChgInfo == null ? null : wkChgInfo.LocalInfo;
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceTreeHandler mTreeHandler;
    }
}
