/*
 * Runs a workspace checkin or shelve of given paths. It gets the pending change tree, locks the
 * workspace, and then filters the tree, fills local file info and removes unchanged data before
 * building checkin trees against the current head. Two nested loops drive the work.
 * DoCheckinWithRetries makes up to 20 passes while steps report failure, and
 * TryDoCheckinWithOutOfDateHeadRetries reloads the head up to four times when a branch head has
 * moved. Each CheckinTree covers one mount with xlinked mounts as children. Permission, upload and
 * head checks walk it breadth-first, while confirmation commits children before parents. One
 * ConfirmedMounts object spans all passes and decides which uploads are removed after a failure.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Locks;
using Codice.Client.Common.Tree;
using Codice.Client.IssueTracker;
using Codice.Client.GameUI.Trees;
using Codice.Client.GameUI.Checkin.FsFillers;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.Lock;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.GameUI.Checkin
{
    /// <summary>
    /// Besides its constructor settings, an instance keeps the latest ServerDataFiller and the
    /// repository last found out of date, both set during a run.
    /// </summary>
    public class CheckinOperation
    {
        public CheckinOperation(WorkspaceInfo wkInfo,
            CheckinProgress progress, bool bKeepLock, bool bShelve)
        {
            mWkInfo = wkInfo;
            mProgress = progress;
            mbKeepLock = bKeepLock;
            mbShelve = bShelve;
        }

        /// <summary>
        /// Plain path checkin. ignoredErrors comes from building the change tree and is passed on
        /// to the filter and fill steps. With no changes, progress is set to Finished and null is
        /// returned without locking the workspace.
        /// </summary>
        public CheckinTree Checkin(
            string[] paths,
            string comment,
            bool bRecursive,
            bool bIgnoreErrors,
            out string logCheckinInIssueTrackerErrorMessage,
            out List<ItemError> ignoredErrors)
        {
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                mWkInfo, WorkspaceCommandType.Partial);

            IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();
            TreeChangedNode changedTreeToCi = handler.GetChangesTreeForPaths(
                mWkInfo, paths, bRecursive, bIgnoreErrors, out ignoredErrors);

            if (changedTreeToCi == null)
            {
                mProgress.Status = CheckinProgress.CheckinStatus.Finished;
                logCheckinInIssueTrackerErrorMessage = null;
                return null;
            }

            WorkspaceXlinkList wkXlinks = handler.GetWorkspaceXlinks(mWkInfo);
            
            // Nothing is pre-ignored here, unlike the overload that takes discarded conflicts.
            IgnoredChanges ignoredChanges = new IgnoredChanges();

            return Checkin(changedTreeToCi, comment, wkXlinks, ignoredChanges, bIgnoreErrors, ignoredErrors,
                out logCheckinInIssueTrackerErrorMessage);
        }

        /// <summary>
        /// Variant that builds the tree non-recursively without ignoring errors and ignores the
        /// items of the discarded conflicts. Unlike the other overload, it leaves the progress
        /// status untouched when there is nothing to check in.
        /// </summary>
        public CheckinTree Checkin(
            string[] paths,
            string comment,
            IList<CheckinConflict> conflictingChangesToFilter,
            out string logCheckinInIssueTrackerErrorMessage)
        {
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                mWkInfo, WorkspaceCommandType.Partial);

            IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();
            List<ItemError> itemErrors;
            TreeChangedNode changedTreeToCi = handler.GetChangesTreeForPaths(
                mWkInfo, paths, false, false, out itemErrors);

            if (changedTreeToCi == null)
            {
                logCheckinInIssueTrackerErrorMessage = null;
                return null;
            }
            WorkspaceXlinkList wkXlinks = handler.GetWorkspaceXlinks(mWkInfo);

            IgnoredChanges ignoredChanges = new IgnoredChanges();
            ignoredChanges.IgnoreItemsInDiscarededConflics(conflictingChangesToFilter);

            return Checkin(changedTreeToCi, comment, wkXlinks, ignoredChanges, false, itemErrors,
                out logCheckinInIssueTrackerErrorMessage);
        }

        /// <summary>
        /// Does nothing until FillData has created mServerFiller, and afterwards forwards to the
        /// most recent filler.
        /// </summary>
        public void UpdateCurrentUploadBlock()
        {
            if (mServerFiller == null)
                return;

            mServerFiller.UpdateCurrentUploadBlock();
        }

        /// <summary>
        /// Holds the workspace lock for the whole attempt. The finally block releases it and marks
        /// progress Finished, even when an exception escapes.
        /// </summary>
        CheckinTree Checkin(
            TreeChangedNode changedTreeToCi, 
            string comment, 
            WorkspaceXlinkList wkXlinks,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            out string logCheckinInIssueTrackerErrorMessage)
        {
            logCheckinInIssueTrackerErrorMessage = null;

            TransactionManager.Get().LockWorkspace(mWkInfo, LockingOperationType.Checkin);

            try
            {
                // Created once so that mounts confirmed in one pass stay confirmed in later passes
                // and in the cleanup below.
                ConfirmedMounts confirmedMounts = new ConfirmedMounts();

                CheckinTree ciTree = null;

                try
                {
                    ciTree = DoCheckinWithRetries(
                        changedTreeToCi, comment, wkXlinks,
                        ignoredChanges, bIgnoreErrors, ignoredErrors, confirmedMounts);
                }
                catch
                {
                    // On any failure, uploaded data of mounts not yet confirmed is removed, and
                    // the bare throw then rethrows the original exception.
                    RemoveUploadedFilesData(mWkInfo, changedTreeToCi, confirmedMounts);

                    throw;
                }

                // A null tree means nothing was checked in, so the issue tracker extension is not
                // called.
                if (ciTree != null)
                {
                    OperationExtensionManager.Checkin(
                        IssueTrackerExtensionCache.GetIssueTracker(
                            GlobalConfig.Instance, mWkInfo.ClientPath),
                        BuildOperationExtensionResult(ciTree),
                        comment,
                        null,
                        out logCheckinInIssueTrackerErrorMessage);
                }

                // After-checkin trigger failures are thrown only once the checkin and the issue
                // tracker call have completed.
                if (!confirmedMounts.HasFailedAfterCheckinTriggers())
                    return ciTree;

                throw confirmedMounts.GetAfterCheckinTriggerError();
            }
            finally
            {
                mProgress.Status = CheckinProgress.CheckinStatus.Finished;
                TransactionManager.Get().UnlockWorkspace(mWkInfo);
            }
        }

        CheckinTree DoCheckinWithRetries(
            TreeChangedNode changedTreeToCi, 
            string comment,
            WorkspaceXlinkList wkXlinks,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            ConfirmedMounts confirmedMounts)
        {
            // With mbKeepLock there is no ReadOnlySetter, and null is passed on to the cleaner and
            // the restorer.
            ReadOnlySetter readonlySetter = mbKeepLock ?
                null : ReadOnlySetter.CreateForWorkspace(mWkInfo);

            // Each pass filters the original tree again with the current ignoredChanges and
            // ignoredErrors, so any entries later steps add to those lists take effect on the next
            // pass. After 20 passes without a result, it throws.
            for (int nRetries = 0; nRetries < MAX_IGNORED_ERRORS_RETRIES; nRetries++)
            {
                TreeChangedNode filteredChgTreeToCi = IgnoredChangesFilter.Filter(changedTreeToCi, ignoredChanges, ignoredErrors);
                // Nothing left after filtering is not an error: null goes back to Checkin, which
                // then skips the issue tracker.
                if (filteredChgTreeToCi == null)
                    return null;

                // A false result from filling local info starts the next pass instead of failing.
                if (!LocalFsFiller.FillFsInfo(mWkInfo, filteredChgTreeToCi, bIgnoreErrors, ignoredErrors))
                    continue;
                
                // Continues from the filtered tree.
                filteredChgTreeToCi = CleanSameData(filteredChgTreeToCi, wkXlinks, readonlySetter);
                if (filteredChgTreeToCi == null)
                    return null;

                // The finder is built once from the cleaned tree and shared by head generation,
                // permission checks, upload, confirmation and read-only restoring.
                CheckinChangesFinder localChgFinder = CheckinChangesFinder.Build(filteredChgTreeToCi);

                CheckinTree ciTree;
                if (!TryDoCheckinWithOutOfDateHeadRetries(
                        filteredChgTreeToCi, comment, wkXlinks,
                        ignoredChanges, bIgnoreErrors, ignoredErrors, confirmedMounts, localChgFinder,
                        out ciTree))
                {
                    continue;
                }

                // Read-only flags are restored only after the head loop reports success.
                mProgress.Status = CheckinProgress.CheckinStatus.RestoringFilePermissions;
                CheckinReadonlyRestorer.RestoreReadOnly(
                    mWkInfo, localChgFinder, confirmedMounts, readonlySetter);

                return ciTree;
            }

            throw new Common.CmClientException("CHECKIN_TOO_MANY_IGNORED_ERRORS");
        }

        /// <summary>
        /// Returns false to make the caller start a new pass. It returns true with a null tree when
        /// head generation yields nothing to commit, and otherwise returns the root tree's commit
        /// flag. Every iteration reloads the head. After four iterations it throws with the
        /// repository last recorded as out of date.
        /// </summary>
        bool TryDoCheckinWithOutOfDateHeadRetries(
            TreeChangedNode filteredChgTreeToCi,
            string comment,
            WorkspaceXlinkList wkXlinks,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            ConfirmedMounts confirmedMounts,
            CheckinChangesFinder localChgFinder,
            out CheckinTree resultCiTree)
        {
            resultCiTree = null;

            for (int nRetries = 0; nRetries <= MAX_OUT_OF_DATE_HEAD_RETRIES; nRetries++)
            {
                GameUITreeContent headTreeContent = LoadHeadTreeContent(mWkInfo);

                MountPointWithPath rootMount = MountPointWithPath
                    .BuildWorkspaceRootMountPoint(headTreeContent.RootRepInfo);

                // Tracks directories reused from head during generation. They are written back to
                // the workspace both when nothing is committed and after confirmation.
                AddedDirsLoadedFromHead reusedDirs = new AddedDirsLoadedFromHead();

                TreeChangedNode headChgTree;
                if (!TryGenerateHeadChgTree(rootMount,
                        headTreeContent.Tree,
                        filteredChgTreeToCi,
                        wkXlinks,
                        confirmedMounts,
                        reusedDirs,
                        ignoredChanges,
                        bIgnoreErrors,
                        ignoredErrors,
                        localChgFinder,
                        out headChgTree))
                {
                    return false;
                }

                // Success with a null head change tree means there is nothing to commit, so only
                // the reused directories are recorded.
                if (headChgTree == null)
                {
                    AddedDirsLoadedFromHeadUpdater.UpdateAddedDirsLoadedFromHeadOnWorkspace(
                        mWkInfo, rootMount, reusedDirs, localChgFinder);
                    return true;
                }

                // For shelves, the head change tree is adjusted before the checkin tree is built
                // from it.
                if (mbShelve)
                {
                    PromoteCopiedToCheckoutShelveRevisions.Run(headChgTree);
                }

                resultCiTree = BuildCheckinTree(rootMount, headTreeContent.ChangesetId,
                    headChgTree, confirmedMounts, localChgFinder);

                // Heads are checked here and again after the upload in FillData, since a head can
                // move while data uploads.
                if (!CheckHeadsAreUpToDate(resultCiTree))
                    continue;

                CheckinPermissionsChecker.ErrorType errorType = 
                    CheckPermissions(resultCiTree, comment, ignoredChanges, bIgnoreErrors, ignoredErrors, localChgFinder);

                // Disallowed changes end this pass with false, while an out of date head only
                // repeats the head loop.
                if (errorType == CheckinPermissionsChecker.ErrorType.NotAllowedChanges)
                    return false;

                if (errorType == CheckinPermissionsChecker.ErrorType.OutOfDateHead)
                    continue;

                FillData(resultCiTree, localChgFinder);

                if (!CheckHeadsAreUpToDate(resultCiTree))
                    continue;

                ConfirmCheckin(resultCiTree, comment, localChgFinder, confirmedMounts, reusedDirs);

                AddedDirsLoadedFromHeadUpdater.UpdateAddedDirsLoadedFromHeadOnWorkspace(
                    mWkInfo, rootMount, reusedDirs, localChgFinder);

                // False when the root tree was not committed, which sends DoCheckinWithRetries to
                // another pass.
                return resultCiTree.bIsCommited;
            }

            throw new Common.CmClientException("GAME_UI_CI_HEAD_OUT_OF_DATE_ERROR", mRepositoryWithHeadOutOfDate);
        }

        /// <summary>
        /// Checks every mount tree breadth-first and merges the results. NotAllowedChanges
        /// overrides any earlier result. OutOfDateHead is kept only while the result is still None,
        /// and it records that tree's repository.
        /// </summary>
        CheckinPermissionsChecker.ErrorType CheckPermissions(
            CheckinTree ciTree, 
            string comment, 
            IgnoredChanges ignoredChanges, 
            bool bIgnoreErrors, 
            List<ItemError> ignoredErrors, 
            CheckinChangesFinder localChgFinder)
        {
            Queue<CheckinTree> remaining = new Queue<CheckinTree>();
            remaining.Enqueue(ciTree);

            CheckinPermissionsChecker.ErrorType permissionsResult = CheckinPermissionsChecker.ErrorType.None;
            while (remaining.Count > 0)
            {
                ciTree = remaining.Dequeue();

                CheckinPermissionsChecker.ErrorType checkResult = CheckinPermissionsChecker.CheckPermissions(
                    ciTree, comment, ignoredChanges, bIgnoreErrors, ignoredErrors, localChgFinder);
                switch (checkResult)
                {
                    case CheckinPermissionsChecker.ErrorType.None:
                        break;
                    case CheckinPermissionsChecker.ErrorType.OutOfDateHead:
                        if (permissionsResult == CheckinPermissionsChecker.ErrorType.None)
                        {
                            permissionsResult = checkResult;
                            mRepositoryWithHeadOutOfDate = ciTree.RepInfo.GetRepSpec();;
                        }
                        break;
                    case CheckinPermissionsChecker.ErrorType.NotAllowedChanges:
                        permissionsResult = checkResult;
                        break;
                }

                if (!ciTree.HasChildren)
                    continue;

                foreach (CheckinTree child in ciTree.Children)
                    remaining.Enqueue(child);
            }
            return permissionsResult;
        }

        /// <summary>
        /// Returns null when no change remains after removing unchanged data; mbKeepLock and the
        /// ReadOnlySetter are passed through.
        /// </summary>
        TreeChangedNode CleanSameData(TreeChangedNode changedTreeToCi,
            WorkspaceXlinkList wkXlinks,
            ReadOnlySetter readonlySetter)
        {
            SameDataCleaner cleaner = new SameDataCleaner(mWkInfo);
            return cleaner.CleanSameData(
                changedTreeToCi, wkXlinks, mbKeepLock, readonlySetter);
        }

        /// <summary>
        /// Uploads each mount tree breadth-first with one ServerDataFiller, which is stored in a
        /// field so UpdateCurrentUploadBlock can reach it.
        /// </summary>
        void FillData(CheckinTree ciTree, CheckinChangesFinder localChgFinder)
        {
            mProgress.Status = CheckinProgress.CheckinStatus.Uploading;

            mServerFiller = new ServerDataFiller(mWkInfo, localChgFinder, mProgress);

            Queue<CheckinTree> remaining = new Queue<CheckinTree>();
            remaining.Enqueue(ciTree);

            while (remaining.Count > 0)
            {
                ciTree = remaining.Dequeue();

                mServerFiller.FillServerData(ciTree);

                if (!ciTree.HasChildren)
                    continue;

                foreach (CheckinTree child in ciTree.Children)
                    remaining.Enqueue(child);
            }
        }

        /// <summary>
        /// Nothing is removed when the tree has no children or the workspace root mount was
        /// confirmed. Otherwise it collects the root and every xlinked node with children
        /// breadth-first, then cleans each unconfirmed mount.
        /// </summary>
        static void RemoveUploadedFilesData(
            WorkspaceInfo wkInfo, 
            TreeChangedNode changedTree, 
            ConfirmedMounts confirmedMounts)
        {
            if (changedTree == null || !changedTree.HasChildren ||
                 confirmedMounts.IsConfirmed(MountPointId.WORKSPACE_ROOT))
            {
                return;
            }

            List<TreeChangedNode> mountRootsToClean = new List<TreeChangedNode>();
            mountRootsToClean.Add(changedTree);

            Queue<TreeChangedNode> remaining = new Queue<TreeChangedNode>();
            remaining.Enqueue(changedTree);

            while (remaining.Count > 0)
            {
                TreeChangedNode chg = remaining.Dequeue();

                foreach (TreeChangedNode child in chg.Children)
                {
                    // Nodes without children are neither queued nor collected, so an xlink without
                    // children is never a mount root to clean.
                    if (!child.HasChildren)
                        continue;

                    if (child.Xlinked)
                        mountRootsToClean.Add(child);

                    remaining.Enqueue(child);
                }
            }

            RepositoryInfo wkRepInfo =
                CmConnection.Get().GetWorkspaceTreeHandler().
                    GetRepositoryFromPath(wkInfo.ClientPath);

            foreach (TreeChangedNode mountRoot in mountRootsToClean)
            {
                MountPointId mountPointId = GetMountPointId(mountRoot);

                if (confirmedMounts.IsConfirmed(mountPointId))
                    continue;

                // The root uses the workspace repository, and each xlink uses the repository
                // resolved from its own repository spec.
                RepositoryInfo repInfo = !mountRoot.Xlinked ?
                    wkRepInfo :
                    RepositorySpecResolverProvider.Get().GetRepInfo(mountRoot.ClientXLink.RepSpec);

                UploadedDataCleaner.RemoveUploadedFiles(
                    repInfo, UploadedDataCleaner.GetUploadedFilesData(mountRoot));
            }
        }

        /// <summary>
        /// Rebuilds the nested id that CheckinDifferencesBuilder produces. Xlinks are pushed from
        /// the node up to the root, then popped outermost first. Example: for root, X1, X2, it
        /// yields BuildForXlink(X2, BuildForXlink(X1, WORKSPACE_ROOT)).
        /// </summary>
        static MountPointId GetMountPointId(TreeChangedNode mountRoot)
        {
            if (!mountRoot.Xlinked)
                return MountPointId.WORKSPACE_ROOT;

            Stack<TreeChangedNode> xlinkStack = new Stack<TreeChangedNode>();

            TreeChangedNode crrChgNode = mountRoot;
            while (crrChgNode != null)
            {
                if (crrChgNode.Xlinked)
                    xlinkStack.Push(crrChgNode);

                crrChgNode = crrChgNode.Parent;
            }

            MountPointId result = MountPointId.WORKSPACE_ROOT;
            while (xlinkStack.Count > 0)
                result = MountPointId.BuildForXlink(xlinkStack.Pop().Xlink.GUID, result);

            return result;
        }

        /// <summary>
        /// Shelves get no working branch. The xlink list is read again here rather than reusing the
        /// one passed to the retry loops.
        /// </summary>
        CheckinTree BuildCheckinTree(MountPointWithPath rootMount,
            long headChangeset, TreeChangedNode changedTreeToCi, 
            ConfirmedMounts confirmedMounts, CheckinChangesFinder localChgFinder)
        {
            mLog.InfoFormat("Building checkin info to commit in cs:{0}@{1}", headChangeset, rootMount.RepSpec);
            IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();
            BranchInfo bi = mbShelve ? null : handler.GetWorkingBranch(mWkInfo, rootMount);
            WorkspaceXlinkList wkXlinks = BaseCommandsImpl.GetXLinks(mWkInfo);

            return CheckinTreeBuilder.BuildCheckinTree(
                rootMount.RepSpec, bi, headChangeset,
                changedTreeToCi, confirmedMounts, localChgFinder, wkXlinks);
        }

        /// <summary>
        /// Shelve trees skip the check. Otherwise it stops at the first tree, breadth-first, whose
        /// branch head is out of date and records that repository for the final error.
        /// </summary>
        bool CheckHeadsAreUpToDate(CheckinTree ciTree)
        {
            if (ciTree.IsShelve)
                return true;

            Queue<CheckinTree> remaining = new Queue<CheckinTree>();
            remaining.Enqueue(ciTree);

            while (remaining.Count > 0)
            {
                ciTree = remaining.Dequeue();

                if (!BranchHeadChecker.IsHeadUpToDate(ciTree))
                {
                    mRepositoryWithHeadOutOfDate = ciTree.RepInfo.GetRepSpec();
                    return false;
                }

                if (!ciTree.HasChildren)
                    continue;

                foreach (CheckinTree child in ciTree.Children)
                    remaining.Enqueue(child);
            }

            return true;
        }

        /// <summary>
        /// Sets the progress status and creates one confirmer shared by the whole recursive
        /// confirmation.
        /// </summary>
        void ConfirmCheckin(CheckinTree ciTree, string comment, CheckinChangesFinder localChgFinder,
            ConfirmedMounts confirmedMounts, AddedDirsLoadedFromHead reusedDirs)
        {
            mProgress.Status = CheckinProgress.CheckinStatus.Confirming;

            CheckinConfirmer confirmer =
                new CheckinConfirmer(mWkInfo, localChgFinder, mbKeepLock);

            ConfirmCheckin(ciTree, comment, confirmer, confirmedMounts, reusedDirs);
        }

        /// <summary>
        /// Children are confirmed before their parent, and the first uncommitted child stops the
        /// walk, so a parent is never confirmed while one of its child mounts is uncommitted.
        /// </summary>
        void ConfirmCheckin(CheckinTree ciTree, string comment, CheckinConfirmer confirmer,
            ConfirmedMounts confirmedMounts, AddedDirsLoadedFromHead reusedDirs)
        {
            if (ciTree.HasChildren)
            {
                foreach (CheckinTree child in ciTree.Children)
                {
                    ConfirmCheckin(child, comment, confirmer, confirmedMounts, reusedDirs);
                    if (!child.bIsCommited) return;
                }
            }

            confirmer.ConfirmCheckin(ciTree, reusedDirs, comment);

            // An uncommitted tree records its repository as out of date and leaves ConfirmedMounts
            // unchanged.
            if (!ciTree.bIsCommited) 
            {
                mRepositoryWithHeadOutOfDate = ciTree.RepInfo.GetRepSpec();
                return;
            }

            reusedDirs.RemoveMountAddedDirsLoadedFromHead(ciTree.Mount.Id);
            
            // Once confirmed, the mount is skipped by later difference building and its uploads
            // are not removed on failure.
            confirmedMounts.Add(ciTree.Mount.Id);

            if (ciTree.AfterCiTriggerError == null)
                return;

            // Trigger errors are collected rather than thrown, so the remaining mounts still get
            // confirmed, and Checkin throws the error at the end.
            confirmedMounts.AddAfterCheckinTriggerError(
                ciTree.Mount.Mount, ciTree.AfterCiTriggerError);
        }

        /// <summary>
        /// Builds per-mount differences from the local change tree, then has
        /// HeadChangedTreeGenerator apply them to the loaded head tree.
        /// </summary>
        bool TryGenerateHeadChgTree(
            MountPointWithPath rootMount,
            TreeNode headTree,
            TreeChangedNode changedTreeToCi,
            WorkspaceXlinkList wkXlinks,
            ConfirmedMounts confirmedMounts,
            AddedDirsLoadedFromHead reusedDirs,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            CheckinChangesFinder localChgFinder,
            out TreeChangedNode headChgTree)
        {
            CheckinDifferencesTree ciDifferences = CheckinDifferencesBuilder
                .BuildDifferences(rootMount, changedTreeToCi, wkXlinks, confirmedMounts);

            return HeadChangedTreeGenerator.TryGenerateHeadChangedTree(
                headTree,
                ciDifferences,
                confirmedMounts,
                reusedDirs,
                true,
                ignoredChanges,
                bIgnoreErrors,
                ignoredErrors,
                localChgFinder,
                out headChgTree);
        }

        /// <summary>
        /// Throws when the head tree cannot be loaded, so every head iteration works on a real
        /// tree.
        /// </summary>
        GameUITreeContent LoadHeadTreeContent(WorkspaceInfo wkInfo)
        {
            GameUITreeContent result = TreeLoader.GetHeadTree(wkInfo);

            if (result == null || result.Tree == null)
                throw new Common.CmClientException("INCORRECT_SELECTOR");

            return result;
        }

        /// <summary>
        /// Mirrors the checkin tree with one result per mount, labelled in cs:id@repspec form. For
        /// example, changeset 42 gives cs:42@ followed by the repository spec.
        /// </summary>
        OperationExtensionResult BuildOperationExtensionResult(CheckinTree resultCheckinTree)
        {
            OperationExtensionResult result = new OperationExtensionResult(
                resultCheckinTree.HeadChgTree,
                string.Format("cs:{0}@{1}",
                    resultCheckinTree.CreatedChangesetId,
                    resultCheckinTree.RepInfo.GetRepSpec()));

            if (!resultCheckinTree.HasChildren)
                return result;

            foreach (CheckinTree children in resultCheckinTree.Children)
            {
                OperationExtensionResult childrenResult = BuildOperationExtensionResult(children);

                if (childrenResult != null)
                    result.Children.Add(childrenResult);
            }

            return result;
        }

        /// <summary>
        /// The head loop runs from 0 to this value inclusive, which is four tries, while the
        /// ignored-errors loop uses &lt; and runs 20 times.
        /// </summary>
        const int MAX_OUT_OF_DATE_HEAD_RETRIES = 3;
        const int MAX_IGNORED_ERRORS_RETRIES = 20;

        readonly WorkspaceInfo mWkInfo;
        readonly CheckinProgress mProgress;
        readonly bool mbKeepLock;
        readonly bool mbShelve;

        ServerDataFiller mServerFiller;

        /// <summary>
        /// Set by the head checks, the permission checks and confirmation, and read by the error
        /// thrown when the head loop runs out.
        /// </summary>
        RepositorySpec mRepositoryWithHeadOutOfDate;

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
