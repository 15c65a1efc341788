/*
 * Applies a finished checkin to the cached workspace tree while holding the tree's writer lock. It
 * cleans the mount's part of the changes tree and gives the workspace nodes under the mount their
 * result revisions; only the file variant also updates locks. A new CheckinLocksUpdater is built
 * for each call. ChangesCleaner asks it which files stay checked out, which fills its lock lists,
 * and UpdateLocks later applies those lists, so the updater must live through the cleaning step.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin
{
    public class ResultUpdater
    {
        public ResultUpdater(
            WorkspaceInfo wkInfo,
            IChangesFinder ciChangesFinder,
            bool bKeepLocked)
        {
            mbKeepLocked = bKeepLocked;
            mWkInfo = wkInfo;
            mCiChangesFinder = ciChangesFinder;
            mWkUpdater = new WorkspaceTreeUpdater(wkInfo, ciChangesFinder);
        }

        public void UpdateCheckinResult(
            MountPointWithPath mount,
            BranchInfo branch,
            IResultFinder resultFinder,
            bool bAfterCheckin)
        {
            // Locks are updated here; the directories variant passes a null branch and skips
            // locks.
            DoUpdateCheckinResult(
                mount, branch, resultFinder,
                true, bAfterCheckin);
        }

        public void UpdateCheckinResultForDirectories(
            MountPointWithPath mount,
            IResultFinder resultFinder)
        {
            DoUpdateCheckinResult(
                mount, null, resultFinder,
                false, false);
        }

        void DoUpdateCheckinResult(
            MountPointWithPath mount,
            BranchInfo branch,
            IResultFinder resultFinder,
            bool bUpdateLocks,
            bool bAfterCheckin)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);

            WorkspaceTree.WriterLockInfo wkTreeLock =
                wkTree.AcquireWriterLock();

            try
            {
                CheckinLocksUpdater locksUpdater =
                    new CheckinLocksUpdater(
                        mWkInfo, mount, branch, resultFinder, mbKeepLocked);

                // Cleaning must run before UpdateLocks, because cleaning is what fills
                // locksUpdater's lists.
                UpdateChangedTree(
                    mount, resultFinder, locksUpdater, wkTree);

                mWkUpdater.UpdateWorkspaceTree(
                    mount.Id, mount.MountPath, resultFinder);

                if (!bUpdateLocks)
                    return;

                locksUpdater.UpdateLocks(bAfterCheckin);
            }
            finally
            {
                // Runs on every exit, including the early return when locks are skipped and any
                // exception.
                wkTree.ReleaseWriterLock(ref wkTreeLock);
            }
        }

        void UpdateChangedTree(
            MountPointWithPath mount,
            IResultFinder resultFinder,
            CheckinLocksUpdater locksUpdater,
            WorkspaceTree wkTree)
        {
            TreeChangedNode chgTree = wkTree.UnsafeGetInternalChangesTree(false);

            TreeChangedNode mountChgRoot =
                (TreeChangedNode)Codice.CM.Common.Tree.TreeWalker.GetNodeForPath(
                    mount.MountPath, chgTree);

            // If there is no changed node at the mount path, there are no local changes under this
            // mount to clean.
            if (mountChgRoot == null)
                return;

            // True when the mount root itself was checked in and left with no children; otherwise
            // PurgeTree gets a second chance to empty it.
            bool bIsTreeEmpty = ChangesCleaner.CleanChanges(
                mount.Id, mountChgRoot,
                mCiChangesFinder, locksUpdater,
                resultFinder);

            if (!bIsTreeEmpty)
                bIsTreeEmpty = ChangedTreePurger.PurgeTree(
                    mountChgRoot, resultFinder);

            if (bIsTreeEmpty && mount.IsWorkspaceRoot)
            {
                // If it's the root we need to clean the changes tree
                // so in the next GetWorkspaceStatus the tree is loaded
                // in case there are changes in repository (besides those
                // that has been removed after checkin
                WorkspaceTreeCache.GetWorkspaceTree(
                    mWkInfo).CleanChangesTree();
                return;
            }

            // We always must update all create the correct paths of WChanged
            // with directories.
            ChangedTreeUpdater.UpdateChgTree(mountChgRoot, resultFinder);
        }

        /// <summary>
        /// Passed to every CheckinLocksUpdater to choose between keeping locks and releasing them.
        /// </summary>
        bool mbKeepLocked;
        WorkspaceInfo mWkInfo;
        IChangesFinder mCiChangesFinder;
        /// <summary>
        /// Built once, and it shares the changes finder with the cleaner, so both see the same
        /// checkin data.
        /// </summary>
        WorkspaceTreeUpdater mWkUpdater;
    }
}
