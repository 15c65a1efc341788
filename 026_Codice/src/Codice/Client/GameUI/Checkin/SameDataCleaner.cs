/*
 * Strips same-data changes from a tree about to be checked in and, unless locks are kept, reverts
 * those items in the workspace. The filter produces the reduced tree and fills a SameDataInfo.
 * Inside a workspace check-in transaction, the cleaner then restores the original revisions mount
 * by mount. Afterwards it reapplies read-only attributes to the filtered files. The reduced tree,
 * possibly null, is returned in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.GameUI.Checkin.SameData;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.Tree.GameUI.Checkin;

namespace Codice.Client.GameUI.Checkin
{
    public class SameDataCleaner
    {
        public SameDataCleaner(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public TreeChangedNode CleanSameData(
            TreeChangedNode changedTreeToCi,
            WorkspaceXlinkList wkXlinks,
            IReadonlySetter readonlySetter)
        {
            // Defaults to not keeping locks, so the workspace is cleaned when anything was
            // filtered.
            return CleanSameData(changedTreeToCi, wkXlinks, false, readonlySetter);
        }

        public TreeChangedNode CleanSameData(
            TreeChangedNode changedTreeToCi,
            WorkspaceXlinkList wkXlinks,
            bool bKeepLock,
            IReadonlySetter readonlySetter)
        {
            SameDataInfo info = new SameDataInfo();

            WorkspaceFileLocaInfoFinder wkLocalInfoFinder = new WorkspaceFileLocaInfoFinder(mWkInfo);
                                                                                    
            TreeChangedNode changedTreeToCiNoSameData = SameDataFilter.FilterSameData(
                changedTreeToCi, wkXlinks, info, wkLocalInfoFinder);

            // When nothing was filtered, the workspace needs no change.
            if (!info.HasSameData)
                return changedTreeToCiNoSameData;

            // With bKeepLock set, the tree is still filtered, but the workspace is left untouched
            // and its checkouts remain.
            if (bKeepLock)
                return changedTreeToCiNoSameData;

            CleanSameDataOnWorkspace(info);

            RestoreReadonly(info, readonlySetter);

            return changedTreeToCiNoSameData;
        }

        /// <summary>
        /// Any failure rolls the transaction back and rethrows. The commit runs only after every
        /// mount has been updated.
        /// </summary>
        void CleanSameDataOnWorkspace(SameDataInfo info)
        {
            TransactionManager.Get().CreateWorkspaceTransaction(
                mWkInfo, LockingOperationType.Checkin);

            try
            {
                ResultUpdater resultUpdater = new ResultUpdater(mWkInfo, info, false);

                List<MountSameDataInfo> mounts = info.GetMountsWithSameData();
                // Mounts are processed in the reverse of the path sorter's order, using the mount
                // repository paths.
                mounts.Sort(
                    new MountSameDataInfoReversePathComparer(
                        PathHelper.GetPathSorter()));

                IWorkspaceTreeHandler wkTreeHandler =
                    CmConnection.Get().GetWorkspaceTreeHandler();

                foreach (MountSameDataInfo mount in mounts)
                {
                    MountPointWithPath mountPoint = wkTreeHandler.GetMountPointFromCmPath(
                        mWkInfo, mount.MountCmPath);

                    // The mount found at the stored path must be the same mount recorded during
                    // filtering. Otherwise the workspace changed in the meantime and the whole
                    // operation is aborted.
                    if (mountPoint == null ||
                        !mountPoint.Id.Equals(mount.MountId))
                        throw new NotSupportedException(
                            string.Format("The mount point for {0} is out of date",
                                mount.MountCmPath));

                    BranchInfo branch = wkTreeHandler.TryGetWorkingBranch(
                        mWkInfo, mountPoint);

                    // Restores the recorded original revisions for this mount against its working
                    // branch.
                    resultUpdater.UpdateCheckinResult(
                        mountPoint, branch, mount.OriginalRevisions, false);
                }

                TransactionManager.Get().CommitWorkspaceTransaction(mWkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);
                throw;
            }
        }

        void RestoreReadonly(
            SameDataInfo info,
            IReadonlySetter readonlySetter)
        {
            // With no setter, or with a workspace that is entirely writable, there are no
            // attributes to restore.
            if (readonlySetter == null)
                return;

            if (readonlySetter.IsAllWorkspaceWritable())
                return;

            IList<string> cmPaths = info.GetFilteredCmPaths();
            foreach (string cmPath in cmPaths)
                TrySetReadonlyAttributes(cmPath, readonlySetter);
        }

        /// <summary>
        /// Failures are logged and swallowed per path, so one file does not stop the remaining
        /// ones.
        /// </summary>
        void TrySetReadonlyAttributes(string cmPath, IReadonlySetter readonlySetter)
        {
            try
            {
                string wkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath, cmPath,
                    Path.DirectorySeparatorChar);

                readonlySetter.SetReadOnlyAttributes(wkPath);
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("Checkin");
                log.ErrorFormat("Error setting the read only protection to {0}. Error: {1}",
                    cmPath, ex.Message);
                log.DebugFormat("StackTrace: {0}",
                    ex.StackTrace);
            }
        }

        WorkspaceInfo mWkInfo;
    }
}
