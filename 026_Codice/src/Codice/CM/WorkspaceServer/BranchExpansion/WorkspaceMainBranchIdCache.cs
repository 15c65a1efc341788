/*
 * Caches the workspace's main branch id together with the selector file stamp read when the id was
 * stored. A read returns the id only while the current stamp equals the stored one, and otherwise
 * clears the entry. All access goes through one lock, and -1 means no entry.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.BranchExpansion
{
    internal class WorkspaceMainBranchIdCache
    {
        internal WorkspaceMainBranchIdCache(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        internal bool TryGetWorkspaceMainBranchId(out long brId)
        {
            lock (mSyncLock)
            {
                brId = mWkMainBrId;

                // Storing -1 through SetWorkspaceMainBranchId is indistinguishable from an empty
                // cache, so an unresolved branch is never served from here.
                if (mWkMainBrId == -1L)
                    return false;

                if (IsUpToDate())
                    return true;

                // The selector stamp changed, so the id is dropped and the caller must resolve it
                // again.
                brId = -1L;
                mWkMainBrId = -1L;
                return false;
            }
        }

        internal void SetWorkspaceMainBranchId(long brId)
        {
            lock (mSyncLock)
            {
                mWkMainBrId = brId;
                mSelectorStamp =
                    WorkspaceDataStore.Get().GetWorkspaceSelectorStamp(
                        mWkInfo);
            }
        }

        bool IsUpToDate()
        {
            // Without a stored stamp the entry is treated as stale.
            if (mSelectorStamp == null)
                return false;

            FileStamp selectorStamp =
                WorkspaceDataStore.Get().GetWorkspaceSelectorStamp(
                    mWkInfo);

            return mSelectorStamp.Equals(selectorStamp);
        }

        WorkspaceInfo mWkInfo;

        object mSyncLock = new object();
        long mWkMainBrId = -1L;
        FileStamp mSelectorStamp = null;
    }
}
