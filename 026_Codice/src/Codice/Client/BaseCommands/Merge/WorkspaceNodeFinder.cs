/*
 * Answers MergePathResolver's path questions for one workspace and mount. Each call forwards to
 * the given IWorkspaceItemFinder, adding the stored workspace info and mount. Path validation
 * passes only the mount's Id. Invalidate resets the finder for the whole workspace, not just this
 * mount.
 */
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public class WorkspaceNodeFinder : MergePathResolver.IPathFinder
    {
        public WorkspaceNodeFinder(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceItemFinder wkItemFinder)
        {
            mWkInfo = wkInfo;
            mMount = mount;
            mWkItemFinder = wkItemFinder;
        }

        public string GetItemPath(object itemId)
        {
            return mWkItemFinder.GetItemCmPath(mWkInfo, mMount, itemId);
        }

        public bool IsValidPathForItem(string cmPath, object itemId)
        {
            // Only the mount's Id is passed here, while the other lookups take the full
            // MountPointWithPath.
            return mWkItemFinder.IsValidCmPathForItem(mWkInfo, mMount.Id, cmPath, itemId);
        }

        public void Invalidate()
        {
            mWkItemFinder.InvalidateItemFinder(mWkInfo);
        }

        internal bool IsItemUnderFolder(string itemCmPath, object itemId, object folderId)
        {
            return mWkItemFinder.IsItemUnderFolder(mWkInfo, mMount, itemCmPath, itemId, folderId);
        }

        WorkspaceInfo mWkInfo;
        MountPointWithPath mMount;
        IWorkspaceItemFinder mWkItemFinder;
    }
}
