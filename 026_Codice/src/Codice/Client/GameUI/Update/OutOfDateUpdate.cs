/*
 * Applies pending out-of-date changes to a workspace one mount at a time, then optionally merges
 * file conflicts. The update path runs the before-update triggers, locks the workspace, sets the
 * progress totals, and then works through each mount. For each mount it builds a path resolver,
 * orders the adds, deletes and moves through a dependency checker, applies them and then the
 * changed items, and downloads the queued content. Once a mount is finished, its added directories
 * are stored as fully checked. Cancellation is checked between mounts and between operations. The
 * tree is saved and the workspace unlocked in a finally block, and the mounts that were fully
 * processed are returned.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Checkin;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

namespace Codice.Client.GameUI.Update
{

    public class OutOfDateUpdate
    {
        readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// Built in the constructor from the downloader and progress, and shared by every mount of
        /// a run; work it queues is flushed by DownloadAll at the end of each mount.
        /// </summary>
        OutOfDateOperationsApplier mOperationsApplier;
        /// <summary>
        /// May be null, in which case both the before-update and the after-update triggers are
        /// skipped.
        /// </summary>
        readonly IPartialUpdateTriggerRunner mTriggerRunner;
        readonly UpdateProgress mProgress;
        readonly MergeSolvedFileConflicts mSolvedFileConflicts;
        readonly IToolLauncher mXMergeLauncher;

        public OutOfDateUpdate(
            WorkspaceInfo wkInfo,
            IUpdateDownloader downloader,
            IPartialUpdateTriggerRunner triggerRunner,
            UpdateProgress progress,
            MergeSolvedFileConflicts solvedFileConflicts,
            IToolLauncher xMergeLauncher)
        {
            mWkInfo = wkInfo;
            mOperationsApplier = new OutOfDateOperationsApplier(
                wkInfo, downloader, progress);

            mTriggerRunner = triggerRunner;
            mProgress = progress;
            mSolvedFileConflicts = solvedFileConflicts;
            mXMergeLauncher = xMergeLauncher;
        }

        /// <summary>
        /// File conflicts are merged only after every mount has been processed, so a cancellation
        /// during the mounts leaves them unmerged.
        /// </summary>
        public List<OutOfDateItemsByMount> Run(
            List<OutOfDateItemsByMount> outOfDateItems,
            List<GluonFileConflict> fileConflicts)
        {
            return RunUpdate(
                outOfDateItems, fileConflicts, true);
        }

        /// <summary>
        /// Performs the same update but never touches fileConflicts.
        /// </summary>
        public List<OutOfDateItemsByMount> RunSkippingFileConflicts(
            List<OutOfDateItemsByMount> outOfDateItems,
            List<GluonFileConflict> fileConflicts)
        {
            return RunUpdate(
                outOfDateItems, fileConflicts, false);
        }

        List<OutOfDateItemsByMount> RunUpdate(
            List<OutOfDateItemsByMount> outOfDateItems,
            List<GluonFileConflict> fileConflicts,
            bool bProcessFileConflicts)
        {
            // Runs before the lock is taken and outside the try, so a failing trigger leaves
            // nothing to unlock.
            if (mTriggerRunner != null)
                mTriggerRunner.RunBeforeUpdateTriggers(mWkInfo.ClientPath);

            // The lock taken here is released by EndUpdateOperation in the finally block.
            InitializeUpdateOperation(mWkInfo);
            SetUpdateProgressTotals(
                mProgress, outOfDateItems);

            // One tree handler serves every mount, the conflict merge and EndUpdateOperation,
            // which saves it.
            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            try
            {
                List<OutOfDateItemsByMount> processedAndChanged =
                    new List<OutOfDateItemsByMount>();

                foreach (OutOfDateItemsByMount itemsByMount in outOfDateItems)
                {
                    // On cancellation, returns the mounts completed so far and skips both the
                    // conflict merge and the after-update triggers.
                    if (mProgress.IsCanceled)
                        return processedAndChanged;

                    UpdateItemsByMount(itemsByMount, wkTreeHandler);

                    // A mount interrupted by cancellation is neither saved nor added to the result.
                    if (mProgress.IsCanceled)
                        return processedAndChanged;

                    // Only reached for mounts that ran to the end, so directories from an
                    // interrupted mount are never recorded.
                    SaveNewDirectoriesAsFullyControlled(
                        mWkInfo, itemsByMount.Mount.Mount, itemsByMount.Added);

                    processedAndChanged.Add(itemsByMount);
                }

                if (bProcessFileConflicts)
                {
                    ResolveFileConflicts(
                        mWkInfo, MergeContributorType.MergeContributors,
                        fileConflicts, mProgress, mSolvedFileConflicts,
                        wkTreeHandler, mXMergeLauncher);
                }

                // The report covers only the mounts collected in processedAndChanged.
                if (mTriggerRunner != null)
                {
                    mTriggerRunner.RunAfterUpdateTriggers(
                        mWkInfo.ClientPath,
                        new PartialUpdateUpdatedItemsReport(
                            mWkInfo, processedAndChanged));
                }

                return processedAndChanged;
            }
            finally
            {
                // Runs on a normal return, on a cancellation return and on an exception, so the
                // tree is saved and the lock released in every case.
                EndUpdateOperation(mWkInfo, wkTreeHandler);
            }
        }

        /// <summary>
        /// Merges conflicts in list order. A conflict is skipped when its mount or item path cannot
        /// be resolved or when Merge returns false, and only merged conflicts are recorded as
        /// resolved. A null or empty list returns at once.
        /// </summary>
        public static void ResolveFileConflicts(
            WorkspaceInfo wkInfo,
            MergeContributorType contributorType,
            List<GluonFileConflict> conflicts,
            UpdateProgress progress,
            MergeSolvedFileConflicts solvedConflicts,
            IWorkspaceTreeHandler wkTreeHandler,
            IToolLauncher xMergeLauncher)
        {
            if (conflicts == null || conflicts.Count == 0)
                return;

            FileTypeChecker fileTypeChecker = new FileTypeChecker(
                GlobalConfig.Instance, wkInfo, true);

            Dictionary<MountPoint, WorkspaceNodeFinder> mountFinderMap =
                new Dictionary<MountPoint, WorkspaceNodeFinder>();

            // Incremented before the cancellation check, so the first conflict is reported with
            // index 1.
            int index = 0;

            foreach (GluonFileConflict conflict in conflicts)
            {
                index++;

                if (progress.IsCanceled)
                    return;

                // notify file changed
                solvedConflicts.SetCurrentConflict(
                    new MergeSolvedFileConflicts.CurrentConflict(
                        conflict.Mount.Id, conflict.ItemId, index));

                WorkspaceNodeFinder wkNodeFinder;
                // One node finder is built per mount and reused for later conflicts on the same
                // mount; a mount whose lookup returns null is not cached and is looked up again
                // for each of its conflicts.
                if (!mountFinderMap.TryGetValue(conflict.Mount.Mount, out wkNodeFinder))
                {
                    MountPointWithPath mountWithPath =
                        wkTreeHandler.GetMountPointFromId(
                            wkInfo, conflict.Mount.Id, false);

                    if (mountWithPath == null)
                        continue;

                    wkNodeFinder = MergePathResolverBuilder.
                        BuildWorkspaceNodeFinder(wkInfo, mountWithPath, wkTreeHandler);

                    mountFinderMap.Add(
                        conflict.Mount.Mount, wkNodeFinder);
                }

                // A null path means the item was not found in the workspace tree, so the conflict
                // is left unresolved.
                string itemCmPath = wkNodeFinder.GetItemPath(conflict.ItemId);

                if (itemCmPath == null)
                    continue;

                string itemWkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath,
                    itemCmPath,
                    Path.DirectorySeparatorChar);

                // A false result leaves the conflict out of solvedConflicts.
                if (!MergeGluonFileConflict.Merge(
                    wkInfo, contributorType, conflict, itemWkPath, fileTypeChecker, xMergeLauncher))
                    continue;

                solvedConflicts.AddResolveFile(
                    conflict.Mount.Id, conflict.ItemId, null);
            }
        }

        /// <summary>
        /// Applies the structural operations first, in dependency order, then the changed items in
        /// list order, and downloads last. A cancellation returns before DownloadAll is called.
        /// </summary>
        void UpdateItemsByMount(
            OutOfDateItemsByMount itemsByMount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            MergeMountedPathResolver pathResolver = BuildPathResolver(
                mWkInfo, itemsByMount.Mount, wkTreeHandler);

            List<Difference> sortedOperations = GetSortedOperations(
                itemsByMount.Mount,
                itemsByMount.Added,
                itemsByMount.Deleted,
                itemsByMount.Moved,
                pathResolver,
                wkTreeHandler);

            foreach (Difference diff in sortedOperations)
            {
                if (mProgress.IsCanceled)
                    return;

                switch (diff.Status)
                {
                    case Difference.DiffNodeStatus.Added:
                        mOperationsApplier.UpdateNewItem(
                            itemsByMount.Mount.RepSpec, diff, pathResolver);
                        break;
                    case Difference.DiffNodeStatus.Deleted:
                        mOperationsApplier.DeleteItem(diff, pathResolver);
                        break;
                    case Difference.DiffNodeStatus.Moved:
                        mOperationsApplier.MoveItem(
                            itemsByMount.Mount.RepSpec, (DiffMoved)diff, pathResolver);
                        break;
                    default:
                        // Any other status throws, and the finally block in RunUpdate still saves
                        // the tree and unlocks the workspace.
                        throw new Exception("Unexpected operation type");
                }
            }

            foreach (Difference diff in itemsByMount.Changed)
            {
                if (mProgress.IsCanceled)
                    return;

                // Content updates come after all adds, deletes and moves, so their paths resolve
                // against the already restructured tree.
                mOperationsApplier.UpdateExistingItem(
                    itemsByMount.Mount.RepSpec, diff, pathResolver);
            }

            // Downloads all of the pending downloads
            mOperationsApplier.DownloadAll();
        }

        /// <summary>
        /// The dependency checker orders the operations. Operations it reports as not applicable
        /// are turned into progress error messages instead of stopping the update.
        /// </summary>
        List<Difference> GetSortedOperations(
            MountPointWithPath mount,
            List<DiffChanged> added,
            List<DiffChanged> deleted,
            List<DiffMoved> moved,
            MergePathResolver pathResolver,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            UpdateWorkspaceDependenciesChecker updateDependenciesChecker =
                new UpdateWorkspaceDependenciesChecker(
                    mWkInfo, mount, pathResolver, wkTreeHandler);

            List<Difference> sortedOps = updateDependenciesChecker.GetSortedOperations(
                added, deleted, moved);

            if (updateDependenciesChecker.HasNonApplicableOperations())
            {
                ReportNotApplicableOperations(
                    mount, mProgress,
                    updateDependenciesChecker.GetNotAppliedOperations(),
                    pathResolver);
            }

            return sortedOps;
        }

        /// <summary>
        /// Error paths come from the resolver first and fall back to the difference's own path. A
        /// move is reported under its source path, while its message names the destination path.
        /// </summary>
        void ReportNotApplicableOperations(
            MountPointWithPath mount,
            UpdateProgress progress,
            List<Difference> nonApplicableOps,
            MergePathResolver pathResolver)
        {
            foreach (Difference diff in nonApplicableOps)
            {
                string diffPath = pathResolver.GetDifferencePath(diff);
                if (string.IsNullOrEmpty(diffPath))
                    diffPath = diff.Path;

                string wkDiffPath = GetWorkspacePath(mWkInfo.ClientPath, diffPath);

                switch (diff.Status)
                {
                    case Difference.DiffNodeStatus.Added:
                        mProgress.AddErrorMessage(
                            wkDiffPath,
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.AddNotApplicable, wkDiffPath));
                        break;

                    case Difference.DiffNodeStatus.Deleted:
                        mProgress.AddErrorMessage(
                            wkDiffPath,
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.DeleteNotApplicable, wkDiffPath));
                        break;

                    case Difference.DiffNodeStatus.Moved:
                        DiffMoved diffMoved = (DiffMoved)diff;
                        string movedSrcPath = pathResolver.GetMovedSrcPath(diffMoved);
                        // When the resolver has no source path, the mount-relative SrcPath is
                        // expanded with the mount's full path.
                        if (string.IsNullOrEmpty(movedSrcPath))
                            movedSrcPath = mount.GetFullCmPath(diffMoved.SrcPath);

                        string srcWkPath = GetWorkspacePath(mWkInfo.ClientPath, movedSrcPath);
                        mProgress.AddErrorMessage(
                            srcWkPath,
                            string.Format(BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.MoveNotApplicable), wkDiffPath));
                        break;
                }
            }
        }

        /// <summary>
        /// Takes an Update lock on the workspace; it is paired with the unlock in
        /// EndUpdateOperation.
        /// </summary>
        static void InitializeUpdateOperation(WorkspaceInfo wkInfo)
        {
            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Update);
        }

        /// <summary>
        /// Records every added directory of a mount, with xlinked directories under a mount id
        /// built from the xlink GUID and the current mount id. The stored list is loaded and the
        /// new entries are appended without any duplicate check, and the load and save are skipped
        /// when no directory was added.
        /// </summary>
        static void SaveNewDirectoriesAsFullyControlled(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            List<DiffChanged> addedItems)
        {
            if (addedItems.Count == 0)
                return;

            List<FullyCheckedDirectory> newFullyCheckedDirectories =
                new List<FullyCheckedDirectory>();

            foreach (DiffChanged added in addedItems)
            {
                if (!added.IsDirectory)
                    continue;

                FullyCheckedDirectory directory = new FullyCheckedDirectory();
                directory.MountId = mount.Id;
                directory.ItemId = added.RevInfo.ItemId;

                // An added xlink belongs to its own mount, so the directory id is paired with a
                // mount id derived from the xlink.
                if (added is DiffXlinkChanged)
                {
                    directory.MountId = MountPointId.BuildForXlink(
                        ((DiffXlinkChanged)added).Xlink.GUID, directory.MountId);
                }

                newFullyCheckedDirectories.Add(directory);
            }

            if (newFullyCheckedDirectories.Count == 0)
                return;

            List<FullyCheckedDirectory> fullyCheckedDirectories =
                FullyCheckedDirectoriesStorage.Load(wkInfo);

            fullyCheckedDirectories.AddRange(newFullyCheckedDirectories);

            FullyCheckedDirectoriesStorage.Save(
                wkInfo, fullyCheckedDirectories);
        }

        /// <summary>
        /// The tree is marked and saved while the lock is still held, and unlocking comes last.
        /// </summary>
        static void EndUpdateOperation(
            WorkspaceInfo wkInfo, IWorkspaceTreeHandler wkTreeHandler)
        {
            wkTreeHandler.SetAsGameUIWorkspace(wkInfo);
            wkTreeHandler.SaveTree(wkInfo);
            TransactionManager.Get().UnlockWorkspace(wkInfo);
        }

        /// <summary>
        /// Operations count every entry in all four lists, while elements and bytes count only the
        /// files in Added and Changed. For example, two added files of 10 and 20 bytes, one added
        /// directory, one changed 5-byte file and one delete give 5 operations, 3 elements and 35
        /// bytes.
        /// </summary>
        static void SetUpdateProgressTotals(
            UpdateProgress progress, List<OutOfDateItemsByMount> outOfDateItems)
        {
            long totalsBytes = 0;
            int totalsElements = 0;
            int totalsOperations = 0;

            foreach (OutOfDateItemsByMount item in outOfDateItems)
            {
                totalsOperations += item.Added.Count;
                totalsOperations += item.Changed.Count;
                totalsOperations += item.Deleted.Count;
                totalsOperations += item.Moved.Count;

                foreach (Difference diff in item.Added)
                {
                    if (diff.IsDirectory)
                        continue;

                    totalsElements++;
                    totalsBytes += diff.RevInfo.Size;
                }

                foreach (Difference diff in item.Changed)
                {
                    if (diff.IsDirectory)
                        continue;

                    totalsElements++;
                    totalsBytes += diff.RevInfo.Size;
                }
            }

            progress.SetTotals(totalsBytes, totalsElements, totalsOperations);
        }

        static MergeMountedPathResolver BuildPathResolver(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            WorkspaceNodeFinder finder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                wkInfo, mount, wkTreeHandler);

            return new MergeMountedPathResolver(finder, mount);
        }

        /// <summary>
        /// A null or empty path is returned unchanged, so callers can pass a resolver result that
        /// found nothing.
        /// </summary>
        static string GetWorkspacePath(string wkPath, string cmPath)
        {
            if (cmPath == null || cmPath == string.Empty)
                return cmPath;

            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkPath,
                cmPath,
                Path.DirectorySeparatorChar);
        }
    }
}
