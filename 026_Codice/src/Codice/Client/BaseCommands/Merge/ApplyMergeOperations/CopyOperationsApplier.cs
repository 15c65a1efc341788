/*
 * Applies merge results for copied items and xlinks to the workspace. ProcessCopies runs its copy
 * steps in a fixed order: it works out each node's disk status, locks the candidates and downloads
 * the revisions. With ContinueOnException it then drops the nodes that failed and releases their
 * locks. Finally it writes the remaining nodes into the workspace, checks out the locked paths,
 * and records and logs the changes. Throughout this, wkNodes and diskStatus stay index-aligned, as
 * do lockPaths and lockRevs. Xlink changes follow a separate path that edits or creates the xlink,
 * ensures its directory and protections exist, and records the change. Elapsed times are added to
 * fields of ApplyMerge.Timers.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class CopyOperationsApplier
    {
        /// <summary>
        /// Bit flags combined with |, which IsOptionSet tests one at a time. For example,
        /// AllowOverwrite | ForceLock is 9, which contains 1 and 8 but not 2 or 4.
        /// </summary>
        [Flags]
        internal enum MergeDownloadOptions
        {
            None = 0,
            AllowOverwrite = 1,
            ContinueOnException = 2,
            KeepLocalContentAndCheckout = 4,
            ForceLock = 8,
            // The names MergeOperationsApplier reads: a changed (not added) item overwrites the
            // file on disk, and incoming changes keep a file found on disk as the user's checked
            // out content instead of overwriting it or leaving it private.
            OverwriteExisting = AllowOverwrite,
            IncomingChanges = KeepLocalContentAndCheckout
        }

        /// <summary>
        /// paths, clientXlinks and itemFsProtections are parallel lists read at the same index. The
        /// xlinks are edited first, then each directory is ensured with its own protection, then
        /// the modification is recorded, and finally wkOps sets the protections for all paths under
        /// the SetItemFSProtections timer.
        /// </summary>
        internal static void ProcessChangedXlinks(
            List<string> paths,
            List<ClientXlink> clientXlinks,
            List<int> itemFsProtections,
            MergeWorkspaceOperations wkOps,
            StoreMergedChanges changesStorer,
            ApplyMerge.Timers timers)
        {
            wkOps.EditXlinks(paths, clientXlinks);

            for (int i = 0; i < paths.Count; i++)
            {
                CreateXlinkDirectory(
                    paths[i], itemFsProtections[i]);
            }

            changesStorer.ModifiedXlinks(clientXlinks);

            SetItemFSProtections(
                paths, itemFsProtections, wkOps, timers);
        }

        /// <summary>
        /// Single-item counterpart for a new xlink: creates it, ensures its directory exists with
        /// fsProtection, and records it as added under the xlink GUID rather than an item id.
        /// </summary>
        internal static void ProcessAddedXlink(
            string path,
            ClientXlink xlink,
            int fsProtection,
            MergeWorkspaceOperations wkOps,
            StoreMergedChanges changesStorer)
        {
            wkOps.CreateXlink(path, xlink, fsProtection);

            CreateXlinkDirectory(path, fsProtection);

            changesStorer.AddedItem(xlink.GUID);
        }

        /// <summary>
        /// Returns early, with failedRevInfos null, when there is nothing to copy. wkNodes may
        /// shrink during the call, so afterwards it holds only the nodes that were actually applied
        /// and recorded.
        /// </summary>
        internal static void ProcessCopies(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            List<WorkspaceTreeNode> wkNodes,
            MergeDownloadOptions options,
            MergeChangeType type,
            NotifyMergeProgress progressNotifier,
            MergeWorkspaceOperations wkOps,
            StoreMergedChanges changesStorer,
            ApplyMerge.INotifyMessage notifyMergeMessage,
            ApplyMerge.Timers timers,
            UpdateProgress updateProgress,
            out List<RevisionInfo> failedRevInfos)
        {
            // Assigned before any return, because an out parameter must be set on every path.
            failedRevInfos = null;

            if (IsEmptyList(wkNodes))
                return;

            progressNotifier.SetProgress(new ProgressEventArgs(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ProcessingDirectoryOperationsDownloadingRevisions)));

            List<string> lockPaths = DownloadAndLockCopiedItems(
                wkInfo,
                repSpec,
                wkNodes,
                options,
                wkOps,
                notifyMergeMessage,
                timers,
                updateProgress,
                out failedRevInfos);

            // With ContinueOnException every node may have failed and been removed from wkNodes.
            // Nothing then remains to apply, so the workspace update, checkout and recording are
            // skipped.
            if (IsEmptyList(wkNodes))
                return;

            progressNotifier.SetProgress(new ProgressEventArgs(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ProcessingDirectoryOperationsUpdatingWorkspace)));

            UpdateWorkspace(
                wkInfo,
                wkNodes,
                wkOps,
                timers);

            progressNotifier.SetProgress(new ProgressEventArgs(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ProcessingDirectoryOperationsApplyingFsProtections)));

            // lockPaths no longer holds paths whose download failed, because
            // UnlockFailedCopiedCandidates removed them from this same list instance.
            CheckoutLocks(lockPaths);

            // Records the possibly shortened node list under the given change type, after the
            // workspace has been written.
            changesStorer.ModifiedItems(wkNodes, type);

            LogCopiedItems(wkNodes);
        }

        /// <summary>
        /// Returns the paths still locked. failedRevInfos stays null unless ContinueOnException is
        /// set and some download failed. Locks are taken before any download, and those for failed
        /// items are released at the end.
        /// </summary>
        internal static List<string> DownloadAndLockCopiedItems(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            List<WorkspaceTreeNode> wkNodes,
            MergeDownloadOptions options,
            MergeWorkspaceOperations wkOps,
            ApplyMerge.INotifyMessage notifyMergeMessage,
            ApplyMerge.Timers timers,
            UpdateProgress updateProgress,
            out List<RevisionInfo> failedRevInfos)
        {
            failedRevInfos = null;

            ItemOnDiskLoader itemLoader = new ItemOnDiskLoader(
                wkInfo,
                repSpec,
                notifyMergeMessage,
                updateProgress);

            // Disk status is computed once per node before any lock or download. The list is
            // index-aligned with wkNodes and is read both by lock selection and by the download
            // loop.
            List<ItemOnDiskLoader.DiskStatus> diskStatus = GetDiskStatusOfRevisionsToDownload(
                wkNodes,
                itemLoader,
                IsOptionSet(options, MergeDownloadOptions.AllowOverwrite),
                IsOptionSet(options, MergeDownloadOptions.KeepLocalContentAndCheckout),
                wkInfo.IsDynamic);

            List<string> lockPaths;
            List<RevisionInfo> lockRevs;
            GetLockCandidatesInfo(
                wkNodes,
                diskStatus,
                IsOptionSet(options, MergeDownloadOptions.ForceLock),
                out lockPaths,
                out lockRevs);

            LockCopiedCandidates(
                wkInfo, lockPaths, lockRevs, wkOps);

            bool bContinueOnException = IsOptionSet(options,
                MergeDownloadOptions.ContinueOnException);

            DownloadRevisions(
                wkNodes,
                diskStatus,
                itemLoader,
                timers,
                bContinueOnException);

            if (bContinueOnException)
            {
                // Failed items are removed from the caller's wkNodes list in place, so from here on
                // it leaves out failed items.
                List<WorkspaceTreeNode> downloadedWkNodes;
                ProcessDownloadErrors(
                    itemLoader.GetDownloader().GetFailedDownloadedFileInfo(repSpec),
                    wkNodes,
                    notifyMergeMessage,
                    timers,
                    out downloadedWkNodes,
                    out failedRevInfos);

                // Reference comparison: ProcessDownloadErrors hands back the same list instance
                // when nothing failed, so the clear and refill only happen after a failure.
                if (downloadedWkNodes != wkNodes)
                {
                    wkNodes.Clear();
                    wkNodes.AddRange(downloadedWkNodes);
                }
            }

            // Also reached without ContinueOnException; failedRevInfos is then null and the call
            // returns at once.
            UnlockFailedCopiedCandidates(
                wkInfo,
                failedRevInfos,
                lockPaths, lockRevs,
                wkOps);

            return lockPaths;
        }

        /// <summary>
        /// Writes the nodes through wkOps.OpCopy and adds the milliseconds elapsed since
        /// Environment.TickCount to LoadNewRevisions.
        /// </summary>
        internal static void UpdateWorkspace(
            WorkspaceInfo wkInfo,
            IList<WorkspaceTreeNode> wkNodes,
            MergeWorkspaceOperations wkOps,
            ApplyMerge.Timers timers)
        {
            int iTickCount = Environment.TickCount;

            wkOps.OpCopy(wkInfo, wkNodes);

            timers.UpdateTimer(iTickCount,
                ref timers.LoadNewRevisions);
        }

        /// <summary>
        /// Does nothing for a null or empty list. Otherwise checks out the paths with SkipLock, as
        /// their locks were taken earlier by LockCopiedItems, and with triggers skipped. If the
        /// result still reports a trigger failure, its exception is thrown.
        /// </summary>
        internal static void CheckoutLocks(List<string> lockPaths)
        {
            if (IsEmptyList(lockPaths))
                return;

            CheckoutCmdImpl checkOutCommands = new CheckoutCmdImpl(null);

            CheckoutModifiers modifiers = CheckoutModifiers.ProcessSymlinks |
                CheckoutModifiers.SkipLock | CheckoutModifiers.SkipCloakedCheck |
                CheckoutModifiers.SkipTriggersExecution;

            WkCheckoutResult result = checkOutCommands.CheckOut(
                lockPaths.ToArray(), null, modifiers);

            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;
        }

        /// <summary>
        /// Creates the directory only when it is missing, but always applies the protection, so
        /// this works whether or not the directory already exists.
        /// </summary>
        internal static void CreateXlinkDirectory(
            string path,
            int itemFSProtection)
        {
            if (!BaseServices.DirectoryExists(path))
                BaseServices.CreateDirectory(path);

            BaseServices.SetItemFSProtection(path, true, itemFSProtection, true);
        }

        internal static void SetItemFSProtections(
            List<string> paths,
            List<int> fsProtections,
            MergeWorkspaceOperations wkOps,
            ApplyMerge.Timers timers)
        {
            int iTickCount = Environment.TickCount;

            wkOps.OpSetItemFsProtection(paths, fsProtections);

            timers.UpdateTimer(iTickCount,
                ref timers.SetItemFSProtections);
        }

        /// <summary>
        /// A node becomes a lock candidate when ForceLock is set, when its revision's BranchId is
        /// zero or less, or when its disk status is KeepLocalDataAndCheckout. For example, a node
        /// with BranchId 7 and any other status is skipped unless ForceLock is on. lockPaths and
        /// lockRevs come out index-aligned.
        /// </summary>
        static void GetLockCandidatesInfo(
            List<WorkspaceTreeNode> wkNodes,
            List<ItemOnDiskLoader.DiskStatus> diskStatus,
            bool bForceLock,
            out List<string> lockPaths,
            out List<RevisionInfo> lockRevs)
        {
            lockPaths = new List<string>();
            lockRevs = new List<RevisionInfo>();
            for (int i = 0; i < wkNodes.Count; i++)
            {
                if (!bForceLock &&
                    wkNodes[i].RevInfo.BranchId > 0 &&
                    diskStatus[i] != ItemOnDiskLoader.DiskStatus.KeepLocalDataAndCheckout)
                {
                    continue;
                }

                lockPaths.Add(wkNodes[i].Name);
                lockRevs.Add(wkNodes[i].RevInfo);
            }
        }

        /// <summary>
        /// wkOps is not called at all when there are no candidates.
        /// </summary>
        static void LockCopiedCandidates(
            WorkspaceInfo wkInfo,
            List<string> paths,
            List<RevisionInfo> revs,
            MergeWorkspaceOperations wkOps)
        {
            if (IsEmptyList(revs))
                return;

            wkOps.LockCopiedItems(wkInfo, paths, revs);
        }

        /// <summary>
        /// Releases the locks of items whose download failed, matched by revision Id. It removes
        /// those entries from lockPaths and lockRevs so the caller does not check them out. Returns
        /// at once when either input list is null or empty.
        /// </summary>
        static void UnlockFailedCopiedCandidates(
            WorkspaceInfo wkInfo,
            List<RevisionInfo> failedRevInfos,
            List<string> lockPaths,
            List<RevisionInfo> lockRevs,
            MergeWorkspaceOperations wkOps)
        {
            if (IsEmptyList(lockRevs))
                return;

            if (IsEmptyList(failedRevInfos))
                return;

            List<string> unlockPaths = new List<string>();
            List<RevisionInfo> unlockRevs = new List<RevisionInfo>();

            foreach (RevisionInfo failedRevInfo in failedRevInfos)
            {
                // Walks backward so that RemoveAt does not shift entries not yet visited. Every
                // lock entry with the failed Id is removed, not just the first.
                for (int i = lockRevs.Count - 1; i >= 0; i--)
                {
                    RevisionInfo lockRevInfo = lockRevs[i];
                    if (lockRevInfo.Id != failedRevInfo.Id)
                        continue;
                    unlockPaths.Add(lockPaths[i]);
                    unlockRevs.Add(lockRevInfo);
                    lockPaths.RemoveAt(i);
                    lockRevs.RemoveAt(i);
                }
            }
            if (IsEmptyList(unlockRevs))
                return;

            wkOps.UnLockItems(wkInfo, unlockPaths, unlockRevs);
        }

        /// <summary>
        /// Treats null like an empty list; the out lists left null by earlier steps reach this
        /// check.
        /// </summary>
        static bool IsEmptyList<T>(IList<T> list)
        {
            return list == null || list.Count == 0;
        }

        /// <summary>
        /// Builds the list of nodes that did download. The input list is copied lazily on the first
        /// failure. Each failed node is then removed from the copy, reported to the user, logged,
        /// and has its revision added to failedRevInfos. Example: wkNodes [A, B, C] with a failure
        /// on B gives downloadedWkNodes [A, C] and failedRevInfos [B.RevInfo]. With no failures,
        /// the same list instance comes back and failedRevInfos is null.
        /// </summary>
        static void ProcessDownloadErrors(
            List<MergeDownloadFileInfo> failedDownloadedFileInfos,
            List<WorkspaceTreeNode> wkNodes,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.Timers timers,
            out List<WorkspaceTreeNode> downloadedWkNodes,
            out List<RevisionInfo> failedRevInfos)
        {
            int iTickCount = Environment.TickCount;
            try
            {
                List<WorkspaceTreeNode> newWkNodes = null;
                failedRevInfos = null;

                for (int i = failedDownloadedFileInfos.Count - 1; i >= 0; i--)
                {
                    MergeDownloadFileInfo failedDownloadedFileInfo =
                        failedDownloadedFileInfos[i];

                    if (newWkNodes == null)
                    {
                        newWkNodes = new List<WorkspaceTreeNode>(wkNodes);
                        failedRevInfos = new List<RevisionInfo>();
                    }

                    int iRemoveIndex = newWkNodes.IndexOf(failedDownloadedFileInfo.WkNode);
                    // A node that an earlier failure entry already removed, or that is not in the
                    // list, is skipped, so each node is counted once.
                    if (iRemoveIndex == -1)
                        continue;

                    failedRevInfos.Add(failedDownloadedFileInfo.WkNode.RevInfo);

                    notifyMergeMsg.NotifyMsg(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.CopiedCannotBeApplied),
                        failedDownloadedFileInfo.outputfile,
                        failedDownloadedFileInfo.error));

                    mLog.InfoFormat("Copied revision {0} for item '{1}' ({2}) with " +
                        "FS protections {3} cannot be applied because of {4}",
                        failedDownloadedFileInfo.RevInfo.Id,
                        failedDownloadedFileInfo.outputfile,
                        failedDownloadedFileInfo.RevInfo.ItemId,
                        failedDownloadedFileInfo.WkNode.ItemFsProtection,
                        failedDownloadedFileInfo.error);

                    newWkNodes.RemoveAt(iRemoveIndex);
                }

                if (newWkNodes == null)
                {
                    downloadedWkNodes = wkNodes;
                    return;
                }

                downloadedWkNodes = newWkNodes;
            }
            finally
            {
                // Time spent here is added to DownloadNewRevisions, the same timer
                // DownloadRevisions uses.
                timers.UpdateTimer(iTickCount,
                    ref timers.DownloadNewRevisions);
            }
        }

        /// <summary>
        /// Writes nothing unless info logging is enabled. Protections are printed in octal, e.g.
        /// 420 as 644, and -1 is printed as a dash.
        /// </summary>
        static void LogCopiedItems(IList<WorkspaceTreeNode> wkNodes)
        {
            if (!mLog.IsInfoEnabled())
                return;

            for (int i = 0; i < wkNodes.Count; i++)
            {
                WorkspaceTreeNode wkNode = wkNodes[i];

                mLog.InfoFormat("Copied revision {0} for item '{1}' ({2}) with " +
                    "FS protections {3}", wkNode.RevInfo.Id, wkNode.Name,
                    wkNode.RevInfo.ItemId, wkNode.ItemFsProtection == -1 ?
                    "-" : Convert.ToString(wkNode.ItemFsProtection, 8));
            }
        }

        static List<ItemOnDiskLoader.DiskStatus> GetDiskStatusOfRevisionsToDownload(
            List<WorkspaceTreeNode> wkNodes,
            ItemOnDiskLoader itemLoader,
            bool bAllowOverwrite,
            bool bKeepLocalDataAndCheckout,
            bool bIsDynamicWk)
        {
            List<ItemOnDiskLoader.DiskStatus> diskStatus =
                new List<ItemOnDiskLoader.DiskStatus>();

            for (int i = 0; i < wkNodes.Count; i++)
            {
                diskStatus.Add(itemLoader.GetDiskStatus(
                    wkNodes[i],
                    bAllowOverwrite,
                    bKeepLocalDataAndCheckout,
                    bIsDynamicWk));
            }

            return diskStatus;
        }

        /// <summary>
        /// Passes each node to LoadItemOnDisk with its matching disk status, then calls
        /// DownloadPending for whatever is still outstanding.
        /// </summary>
        static void DownloadRevisions(
            List<WorkspaceTreeNode> wkNodes,
            List<ItemOnDiskLoader.DiskStatus> diskStatus,
            ItemOnDiskLoader itemLoader,
            ApplyMerge.Timers timers,
            bool bContinueOnException)
        {
            int iTickCount = Environment.TickCount;

            try
            {
                if (bContinueOnException)
                    itemLoader.GetDownloader().DisableStopOnException();

                for (int i = 0; i < wkNodes.Count; i++)
                    itemLoader.LoadItemOnDisk(wkNodes[i], diskStatus[i]);

                itemLoader.GetDownloader().DownloadPending();
            }
            finally
            {
                // Runs in finally, so the downloader shared through itemLoader is back to stopping
                // on exceptions even when loading throws.
                itemLoader.GetDownloader().EnableStopOnException();

                timers.UpdateTimer(iTickCount,
                    ref timers.DownloadNewRevisions);
            }
        }

        /// <summary>
        /// True only when every bit of flag is set in options. Note that None (0) always tests
        /// true.
        /// </summary>
        static bool IsOptionSet(MergeDownloadOptions options, MergeDownloadOptions flag)
        {
            return (options & flag) == flag;
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
