/*
 * Serializable carriers for lock requests. Items are identified either by item id with loaded and
 * copied revision ids, or by GUID, and each carries a repository path. Sources group such items
 * under a branch id and a workspace name.
 */
using System;

namespace Codice.CM.Common
{
    [System.Serializable()]
    public class ExtendedLockRepItem
    {
        public long ItemId { get { return mItemId; } }
        public long LoadedRevId { get { return mLoadedRevId; } }
        public long CopiedRevId { get { return mCopiedRevId; } }
        public string CmPath { get { return mCmPath; } }

        public ExtendedLockRepItem(long itemId, long loadedRevId, long copiedRevId, string cmPath)
        {
            mItemId = itemId;
            mLoadedRevId = loadedRevId;
            mCopiedRevId = copiedRevId;
            mCmPath = cmPath;
        }

        /// <summary>
        /// Only the path can change after construction; the ids stay as given.
        /// </summary>
        public void SetNewCmPath(string cmPath)
        {
            mCmPath = cmPath;
        }

        long mItemId;
        long mLoadedRevId;
        long mCopiedRevId;
        string mCmPath;
    }

    [System.Serializable()]
    public class LockItem
    {
        public Guid ItemGuid { get { return mItemGuid; } }
        public string CmPath { get { return mCmPath; } }

        public LockItem(Guid itemGuid, string cmPath)
        {
            mItemGuid = itemGuid;
            mCmPath = cmPath;
        }

        Guid mItemGuid;
        string mCmPath;
    }

    /// <summary>
    /// Holds LockRepItem entries, which carry a single revision id, while ExtendedLockRepSource
    /// holds entries with both loaded and copied revision ids.
    /// </summary>
    [System.Serializable()]
    public class LockRepSource
    {
        public long BranchId;
        public string WorkspaceName;
        public LockRepItem[] LockItems;
    }

    [System.Serializable()]
    public class ExtendedLockRepSource
    {
        public long BranchId;
        public string WorkspaceName;
        public ExtendedLockRepItem[] LockItems;
    }
}
