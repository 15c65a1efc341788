/*
 * Decides which lock action applies to each checked-in file that ChangesCleaner asks about, and
 * stores it in one of three lists; UpdateLocks then applies the lists in batch. When locks are
 * kept, added files are newly locked and existing files keep their lock with its revision updated,
 * and both stay checked out. Otherwise existing files are queued for unlocking, and added files
 * get no action.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.CM.WorkspaceServer.Lock;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    internal class CheckinLocksUpdater : ICheckinLocksUpdater
    {
        internal CheckinLocksUpdater(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            BranchInfo checkinBranch,
            IResultFinder resultFinder,
            bool bKeepLocks)
        {
            mWkInfo = wkInfo;
            mMount = mount;
            mResultRevFinder = resultFinder;
            mbKeepLocks = bKeepLocks;
            mCheckinBranch = checkinBranch;

            mItemsToLock = new LockItemList();
            mItemsToKeepLocked = new LockItemList();
            mItemsToUnlock = new LockItemList();
        }

        public bool KeepFileCheckedOut(TreeChangedNode chg)
        {
            if (chg.IsDirectory() || !chg.CheckedOut)
                return false;

            RevisionInfo resultRev;

            // The lock refers to the revision the checkin produced when the finder has one,
            // falling back to the node's current revision.
            if (!mResultRevFinder.TryGetResultRevision(
                    chg.RevInfo.ItemId, out resultRev))
                resultRev = chg.RevInfo;

            ExtendedLockRepItem checkinItem =
                new ExtendedLockRepItem(
                    resultRev.ItemId, resultRev.Id, -1, chg.GetCmPath());

            // An existing file is kept locked and checked out in keep mode, and queued for unlock
            // otherwise.
            if (!chg.Added)
            {
                if (mbKeepLocks)
                {
                    mItemsToKeepLocked.Add(mMount, checkinItem);
                    return true;
                }

                mItemsToUnlock.Add(mMount, checkinItem);
                return false;
            }

            // Without keep mode, nothing is queued for an added file.
            if (!mbKeepLocks)
                return false;

            // Added
            mItemsToLock.Add(mMount, checkinItem);
            return true;
        }

        internal void UpdateLocks(bool bAfterCheckin)
        {
            // In keep mode the unlock list stays empty, since KeepFileCheckedOut fills it only
            // when locks are not kept.
            if (mbKeepLocks)
            {
                DoLocks();
                DoUpdateLocks();
                return;
            }

            DoUnlocks(bAfterCheckin);
        }

        void DoUnlocks(bool bAfterCheckin)
        {
            if (mItemsToUnlock.Dictionary().Count == 0)
                return;

            System.Collections.Generic.ICollection<ExtendedLockRepItem> locks;

            // Only this mount's locks are read; every Add in this class uses mMount, so the list
            // holds no other mount.
            if (!mItemsToUnlock.TryGetMountPointLocks(mMount, out locks))
                return;

            // After a checkin the lock is edited as a checkin; otherwise it is released.
            EditLockType type = bAfterCheckin ? EditLockType.Checkin : EditLockType.Release;

            EditLocks editLocks = new EditLocks(mWkInfo);
            editLocks.EditLockedItems(mMount, mCheckinBranch, locks, type);

            // Clearing the list makes a repeated UpdateLocks call a no-op for these items.
            mItemsToUnlock.Dictionary().Clear();
        }

        void DoLocks()
        {
            if (mItemsToLock.Dictionary().Count == 0)
                return;

            ItemsLocker locker = new ItemsLocker(mWkInfo);
            locker.LockItems(mItemsToLock);

            mItemsToLock.Dictionary().Clear();
        }

        void DoUpdateLocks()
        {
            if (mItemsToKeepLocked.Dictionary().Count == 0)
                return;

            System.Collections.Generic.ICollection<ExtendedLockRepItem> locks;
            if (!mItemsToKeepLocked.TryGetMountPointLocks(mMount, out locks))
                return;

            EditLocks editLocks = new EditLocks(mWkInfo);
            editLocks.EditLockedItems(
                mMount, mCheckinBranch, locks,
                EditLockType.UpdateLockedRevision);

            mItemsToKeepLocked.Dictionary().Clear();
        }

        WorkspaceInfo mWkInfo;
        MountPointWithPath mMount;
        IResultFinder mResultRevFinder;
        bool mbKeepLocks;
        BranchInfo mCheckinBranch;

        LockItemList mItemsToLock;
        LockItemList mItemsToKeepLocked;
        LockItemList mItemsToUnlock;
    }
}
