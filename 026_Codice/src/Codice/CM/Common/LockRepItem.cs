/*
 * Identifies an item to lock by item id and revision id plus its repository path; only the path
 * can change after construction.
 */
using System;

namespace Codice.CM.Common
{
    [System.Serializable()]
    public class LockRepItem
    {
        public long ItemId { get { return mItemId; } }
        public long RevId { get { return mRevId; } }
        public string CmPath { get { return mCmPath; } }

        /// <summary>
        /// Reads ItemId and Id from revInfo, so revInfo must be non-null.
        /// </summary>
        public LockRepItem(RevisionInfo revInfo, string cmPath)
        {
            mItemId = revInfo.ItemId;
            mRevId = revInfo.Id;
            mCmPath = cmPath;
        }

        /// <summary>
        /// With no revision given, RevId becomes Constants.NullId.
        /// </summary>
        public LockRepItem(long itemId, string cmPath)
        {
            mItemId = itemId;
            mRevId = Constants.NullId;
            mCmPath = cmPath;
        }

        public void SetNewCmPath(string cmPath)
        {
            mCmPath = cmPath;
        }

        long mItemId;
        long mRevId;
        string mCmPath;
    }
}
