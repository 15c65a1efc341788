/*
 * Runs an update for one workspace, or for every workspace found under a directory, and returns
 * the accumulated error lines. For each workspace the code resolves a selector and chooses a
 * partial update, a full update, or a merge through the supplied controller when a full update
 * meets pending changes. A standard update locks the workspace and solves the selector into tree
 * content. It then checks that the workspace is not already up to date, builds the shared update
 * data, runs before-update triggers and updates directories breadth-first through the pending
 * queue. It finally cleans up, records the loaded state and, in a finally block, saves the tree
 * and unlocks. mUpdateData and mReport are instance state, so one instance runs one update at a
 * time.
 */
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;
using Codice.Client.Common;

using Codice.LogWrapper;

using System;
using System.Collections.Generic;
using System.Collections;
using Codice.Client.Commands;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.BaseCommands.Update;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.BaseCommands.Config;

using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Mount;
namespace Codice.Client.BaseCommands
{
    public class UpdateCmdImpl : CmdImpl
    {
        /// <summary>
        /// With no merge controller, a full update on a workspace with pending changes ends in an
        /// exception instead of a merge.
        /// </summary>
        public UpdateCmdImpl(ICmdNotifier notifier)
            :this(notifier, string.Empty, null)
        {
        }

        public UpdateCmdImpl (ICmdNotifier notifier, string formatString,
            IRunMergeDuringUpdate mergeController)
            :base(notifier)
        {
            mFormatString = formatString;
            mMergeController = mergeController;
        }

        internal StandardUpdateResult Update(string path, UpdateFlags flags)
        {
            return Update(path, flags, null, null);
        }

        internal StandardUpdateResult Update(
            string path, UpdateFlags flags,
            WorkspaceSelector selector, XmlOutputConfig xmlConfig)
        {
            // A fresh report for each call. In multi-workspace mode every workspace adds its
            // errors to this one report.
            mReport = new UpdateReport();
            mXmlOutputConfig = xmlConfig;
            List<ReportLine> report = RunUpdate(path, selector, flags);

            return new StandardUpdateResult(report);
        }

        /// <summary>
        /// Both allow-lists take effect only if set before Update. A null list means no
        /// restriction.
        /// </summary>
        internal void SetAllowedFiles(IList files)
        {
            mAllowedFiles = files;
        }

        internal void SetAllowedDirs(IList dirs)
        {
            mAllowedDirs = dirs;
        }

        /// <summary>
        /// A path inside a workspace updates that workspace. A path outside any workspace either
        /// fails with ISNOT_WK, when the flags demand a single workspace, or updates every
        /// workspace whose client path lies under it.
        /// </summary>
        List<ReportLine> RunUpdate(string fullPath,
            WorkspaceSelector selector,
            UpdateFlags flags)
        {
            WorkspaceInfo wkInfo = CmConnection.Get().GetWorkspaceHandler().
                GetWorkspaceFromPath(fullPath);

            if (wkInfo != null)
            {
                // update a single workspace
                Update(fullPath, wkInfo, selector, flags);

                // Errors raised inside the standard update are caught and land in this report.
                // Errors raised before it, such as a missing selector or pending changes on a
                // partial update, propagate to the caller.
                return mReport.GetErrorReport();
            }

            if (UpdateFlagsReader.IsSingleWorkspaceUpdate(flags))
                throw new CmException("ISNOT_WK", fullPath);

            // process all workspaces in the fullpath since it's not
            // a single workspace update but a directory full of workspaces
            // this is the case cm update <path> when path has a bunch of
            // workspaces
            ProcessUpdateForMultipleWorkspaces(fullPath, selector, flags);
            return mReport.GetErrorReport();
        }

        void Update(string path,
            WorkspaceInfo wkInfo,
            WorkspaceSelector selector,
            UpdateFlags flags)
        {
            // A caller-supplied selector takes priority. Otherwise the workspace's configured
            // selector is used, and having neither is an error.
            if (selector == null)
            {
                selector = CmConnection.Get().GetSelectorHandler().GetSelector(
                    wkInfo, false);
            }

            if (selector == null)
                throw new CmException("NO_SELECTOR_ON_WKS");

            if (UpdatePreconditionsChecker.IsPartialUpdate(wkInfo, path))
            {
                PartialUpdate(path, wkInfo, selector, flags);
                return;
            }

            FullUpdate(wkInfo, selector, flags);
        }

        void PartialUpdate(
            string path, WorkspaceInfo wkInfo,
            WorkspaceSelector selector, UpdateFlags flags)
        {
            // Any pending change under the path blocks a partial update. The up-to-date check runs
            // first; if it returns normally, the pending-changes exception follows.
            if (UpdatePreconditionsChecker.HasChanges(
                    wkInfo, path, false, mCmdNotifier))
            {
                UpdatePreconditionsChecker.CheckIsUpToDateForChangedPartial(
                    wkInfo, path, selector, flags, mCmdNotifier);
                throw new CannotUpdateWithPendingChangesException();
            }

            MountPointWithPath mount = CmConnection.Get().GetWorkspaceTreeHandler().
                GetMountPointFromPath(path);

            RepositorySpec targetRepSpec = CmConnection.Get().GetSelectorHandler().
                GetTargetRepSpec(selector);

            ProcessStandardUpdate(wkInfo, mount, path, targetRepSpec,
                selector, flags, true);
        }

        void FullUpdate(
            WorkspaceInfo wkInfo, WorkspaceSelector selector, UpdateFlags flags)
        {
            // A full update always starts from the mount at repository path "/".
            MountPointWithPath mount = CmConnection.Get().GetWorkspaceTreeHandler().
                GetMountPointFromCmPath(wkInfo, "/");

            RepositorySpec targetRepSpec = CmConnection.Get().GetSelectorHandler().
                GetTargetRepSpec(selector);

            // Whether changed files must be detected depends on the current and target
            // repositories and on the flags. That result is passed into HasChanges.
            bool bCheckForChangedFilesNeeded = UpdatePreconditionsChecker.
                IsCheckChangedNeeded(mount.RepSpec, targetRepSpec, flags);

            if (!UpdatePreconditionsChecker.HasChanges(
                    wkInfo, wkInfo.ClientPath, bCheckForChangedFilesNeeded,
                    mCmdNotifier))
            {
                ProcessStandardUpdate(wkInfo, mount, wkInfo.ClientPath, targetRepSpec,
                    selector, flags, false);
                return;
            }

            // With pending changes, the up-to-date check runs, and then the update can only
            // proceed as a merge. That requires a merge controller and a workspace for which
            // IsGameUIWorkspace is false.
            UpdatePreconditionsChecker.CheckIsUpToDateForChangedFull(
                wkInfo, mount.RepSpec, targetRepSpec,
                selector, flags, mCmdNotifier);

            if (mMergeController == null)
            {
                throw new Exception(
                    "This frontend doesn't support merge-update. " +
                    "You may want to try using the command line (cm update)");
            }

            if (CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo))
                throw new Exception(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.
                    UpdateWithChangesFromGluonWorkspaceNotAllowed));

            ProcessUpdateWithControlledChanges(wkInfo, selector, mMergeController);
        }

        void ProcessStandardUpdate(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            string path,
            RepositorySpec targetRepSpec,
            WorkspaceSelector selector,
            UpdateFlags flags,
            bool bIsPartial)
        {
            // When the target repository has after-update triggers, GenUpdateReport is forced on.
            // flags is a local copy, but it is passed on to BuildUpdateCommonData, so the update
            // data sees the added flag.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(targetRepSpec);

            TriggerInfo[] triggers = TriggerManager.GetAfterUpdateTriggers(repInfo);
            if (triggers != null && triggers.Length > 0)
                flags |= UpdateFlags.GenUpdateReport;

            bool bShowStats = UpdateFlagsReader.ShowStats(flags);

            UpdateStatistics.Start(bShowStats);

            int iStart = Environment.TickCount;

            mUpdateData = BuildUpdateCommonData(path, wkInfo, flags);
            // Both stay -1 if a failure happens before they are read. The after-update triggers
            // still run with those values.
            long startChangeset = -1;
            long endChangeset = -1;

            // The call context is kept so that ProcessUpdateException can restore it if it has
            // been cleared by the time an error is handled.
            CmCallContext ctx = SetClientContext();

            try
            {
                // The lock is taken inside the try, so FinishUpdateOperation runs in the finally
                // whether the lock, the metadata fetch or the disk work fails.
                InitializeUpdateOperation();

                TreeContent selectorContent = UpdateMetadataRetriever.
                    GetSelectorContent(wkInfo, path, selector, flags,
                    CmConnection.Get().GetSelectorHandler());

                // The target changeset comes from the solved selector; the start changeset is the
                // one currently loaded for the mount. For example, going from 10 to 15 gives start
                // 10 and end 15.
                endChangeset = selectorContent.ChangesetId;

                startChangeset = UpdateMetadataRetriever.GetLoadedChangesetId(
                    wkInfo, mount, mUpdateData.TreeHandler);

                UpdatePreconditionsChecker.CheckIsUpToDate(
                    wkInfo, mount, targetRepSpec, startChangeset,
                    endChangeset, bIsPartial, flags, mCmdNotifier);

                // FillMetadata must come before PerformUpdateOperation, because it stores the tree
                // content and builds WkTree, which the directory and file updaters read.
                FillMetadata(selectorContent, mUpdateData, flags);

                TriggerManager.RunBeforeUpdateTriggers(repInfo, path,
                    startChangeset, endChangeset);

                int iMetadataDownloadTime = LogMetadataDownloadTime(iStart);
                int iTimerUpdateContent = StatTimer.GetTime();

                PerformUpdateOperation(path);

                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerUpdateContent,
                    iTimerUpdateContent);

                LogLocalProcessingTime(iMetadataDownloadTime, iStart);

                int iLastActions = StatTimer.GetTime();

                // These steps run only when the disk update finished without an exception, since
                // any failure jumps to the catch block.
                RemoveOldWkRevs();

                UpdateLoadedChangeset();

                UpdateAppliedTransformerRules();

                CheckDuplicatedItems();

                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerFinalUpdActions,
                    iLastActions);
            }
            catch (Exception ex)
            {
                // The exception is logged and reported but not rethrown. The returned list is
                // discarded because mReport already holds the line.
                ProcessUpdateException(path, ctx, ex);
            }
            finally
            {
                FinishUpdateOperation(wkInfo);
            }

            // Statistics and after-update triggers run on both the success and the failure path,
            // because exceptions are absorbed by the catch.
            UpdateStatistics.Finish(mCmdNotifier, bShowStats, iStart);
            TriggerManager.ExecuteAfterUpdateTriggers(repInfo, path,
                mReport, startChangeset, endChangeset, triggers);
        }

        /// <summary>
        /// Nothing happens when the selector's changeset equals the loaded one. Otherwise the merge
        /// goes from the selector changeset (source) onto the loaded changeset (destination); for
        /// example, loaded 10 and target 15 give source 15 and destination 10.
        /// </summary>
        static void ProcessUpdateWithControlledChanges(
            WorkspaceInfo wkInfo,
            WorkspaceSelector selector,
            IRunMergeDuringUpdate mergeController)
        {
            IWorkspaceTreeHandler wkHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            MountPointWithPath mount = wkHandler.GetMountPointFromPath(wkInfo.ClientPath);

            long loadedChangeset = wkHandler.GetLoadedChangeset(wkInfo, mount);

            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            long selectorChangeset = selectorHandler.GetTargetChangeset(selector);

            if (selectorChangeset == loadedChangeset)
                return;

            MergeSource source = BuildMergeSource(
                mount.Mount, selectorChangeset, loadedChangeset);

            mergeController.ProcessMerge(wkInfo, source, mount);
        }

        /// <summary>
        /// The loaded changeset is recorded only when the update covered the whole workspace root.
        /// A partial update leaves the recorded changeset unchanged.
        /// </summary>
        void UpdateLoadedChangeset()
        {
            bool bIsClientPath = PathHelper.IsSameCleanPath(
                mUpdateData.WkInfo.ClientPath, mUpdateData.BaseUpdatePath);

            if (!bIsClientPath)
                return;

            mUpdateData.TreeHandler.UpdateLoadedChangeset(
                mUpdateData.WkInfo, mUpdateData.UpdatedChangesetId);
        }

        /// <summary>
        /// Same root-only rule as UpdateLoadedChangeset, applied to the transformer rules of the
        /// tree content.
        /// </summary>
        void UpdateAppliedTransformerRules()
        {
            bool bIsClientPath = PathHelper.IsSameCleanPath(
                mUpdateData.WkInfo.ClientPath, mUpdateData.BaseUpdatePath);

            if (!bIsClientPath)
                return;

            mUpdateData.TreeHandler.UpdateAppliedTransformerRules(
                mUpdateData.WkInfo, mUpdateData.TransformerRules);
        }

        /// <summary>
        /// Each workspace under fullPath is updated in list order. An exception thrown by Update
        /// outside the standard update's catch block ends the loop for the remaining workspaces.
        /// </summary>
        void ProcessUpdateForMultipleWorkspaces(string fullPath,
            WorkspaceSelector selector,
            UpdateFlags flags)
        {
            WorkspaceInfo[] wkInfos = CmConnection.Get().GetWorkspaceHandler().
                GetWorkspaceList();

            if (wkInfos == null)
                return;

            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (!PathHelper.IsContainedOn(wkInfo.ClientPath, fullPath))
                    continue;

                Update(wkInfo.ClientPath, wkInfo, selector, flags);
            }
        }

        /// <summary>
        /// A new MessageManager is created for each standard update, using this command's notifier,
        /// format string and XML configuration. The allow-lists passed through are the ones set by
        /// SetAllowedFiles and SetAllowedDirs.
        /// </summary>
        UpdateCommonData BuildUpdateCommonData(string path, WorkspaceInfo wkInfo,
            UpdateFlags flags)
        {
            UpdateCommonData data = new UpdateCommonData(
                path, flags,
                new MessageManager(mCmdNotifier, mFormatString, flags, mXmlOutputConfig),
                mReport);

            data.WkInfo = wkInfo;
            data.AddAllowedDirectories(mAllowedDirs);
            data.AddAllowedFiles(mAllowedFiles);
            data.ReadOnlySetter = ReadOnlySetter.CreateForWorkspace(wkInfo);

            return data;
        }

        /// <summary>
        /// Unresolved xlinks are reported first and do not stop the update. The tree content must
        /// be set before UpdateWorkspaceTree is built, because that tree receives updateData. The
        /// cloaked filter is null when cloaked items are to be updated.
        /// </summary>
        static void FillMetadata(
            TreeContent selectorContent, UpdateCommonData updateData, UpdateFlags flags)
        {
            UpdateMetadataRetriever.CheckUnresolvedXlinks(
                selectorContent,
                updateData.MessageManager,
                updateData.Report);

            updateData.SetTreeContent(selectorContent);

            ICloakedFilter cloakedFilter = BuildCloakedFilter(updateData.WkInfo, flags);

            WorkspaceTreeNode wkMainTreeNode = UpdateMetadataRetriever.
                GetWorkspaceTree(updateData.WkInfo, updateData.BaseUpdatePath,
                                 updateData.TreeHandler);

            updateData.WkTree = new UpdateWorkspaceTree(
                updateData,
                wkMainTreeNode,
                new UpdateDeleter(updateData, cloakedFilter));

            mLog.DebugFormat("SolveSelector {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSolveSelector));

            mLog.DebugFormat("GetWorkspaceContent {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetWkContent));
        }

        /// <summary>
        /// Returns without changes when there is no server revision info. For a directory, the main
        /// node is processed first, and then the pending queue is drained until it is empty, so
        /// directories queued during processing are handled too. Files inside the changed
        /// directories are updated only after every directory pass.
        /// </summary>
        void PerformUpdateOperation(string path)
        {
            if (mUpdateData.UpdInfo == null || mUpdateData.UpdInfo.RevInfo == null)
                return;

            UpdateNode mainNode = new UpdateNode(
                mUpdateData.WkTree.GetNodeForPath(path), mUpdateData.UpdInfo,
                new FsReader().GetFsNodeFromPath(path),
                mUpdateData.GetBaseUpdateMount(), path);

            FileUpdater fileUpdater = new FileUpdater(mUpdateData);

            List<UpdateNode> changedDirectories = new List<UpdateNode>();

            if (mUpdateData.UpdInfo.IsDirectory())
            {
                DirectoryUpdater dirUpdater = new DirectoryUpdater(
                    mUpdateData, fileUpdater);

                dirUpdater.Update(mainNode, changedDirectories);

                while (mUpdateData.PendingDirectoriesCount > 0)
                {
                    UpdateNode node = mUpdateData.GetPendingDirectory();

                    dirUpdater.Update(node, changedDirectories);
                }

                foreach (UpdateNode changedDir in changedDirectories)
                    fileUpdater.Update(changedDir);
            }
            else
            {
                fileUpdater.Update(mainNode);
            }

            // Calculation is reported as finished before the queued downloads start, then symlinks
            // are recreated for the changed directories.
            mUpdateData.MessageManager.NotifyCalculationEnd();

            mLog.Debug("Download the pending files");

            fileUpdater.Downloader.DownloadPending();

            fileUpdater.RecreateSymlinksIfNeeded(changedDirectories);
        }

        void RemoveOldWkRevs()
        {
            mLog.Debug("Delete Old wkrevs");
            mUpdateData.WkTree.DeleteOldWkrevs();
        }

        void CheckDuplicatedItems()
        {
            mLog.Debug("Check duplicate item entries");
            mUpdateData.WkTree.CheckDuplicateItems();
        }

        CmCallContext SetClientContext()
        {
            CmConnection.Get().InitCallContextWithDefaultUser();
            return CmCallContext.Current.Get();
        }

        /// <summary>
        /// The outer exception and, when present, the inner exception are logged with their stack
        /// traces. The error line is classified as a file or a directory error through IsFileError.
        /// </summary>
        IList ProcessUpdateException(
            string path, CmCallContext ctx, Exception ex)
        {
            mLog.ErrorFormat("Exception: {0}{1}{2}",
                ex.Message, Environment.NewLine, ex.StackTrace);

            if (ex.InnerException != null)
            {
                mLog.ErrorFormat("Inner Exception: {0}{1}{2}",
                    ex.InnerException.Message, Environment.NewLine,
                    ex.InnerException.StackTrace);
            }

            if (CmCallContext.Current.Get() == null)
                CmCallContext.Current.Set(ctx);

            mUpdateData.MessageManager.NotifyRawException(ex, path);

            mUpdateData.Report.AddErrorLine(BuildUpdateReport.ExceptionError(
                ex, path, IsFileError(path)));

            return mUpdateData.Report.GetErrorReport();
        }

        /// <summary>
        /// Resolution order: the workspace root is never a file error; a workspace tree node with
        /// revision info decides by its type; otherwise the disk node decides. A path missing from
        /// the disk counts as a file error.
        /// </summary>
        bool IsFileError(string path)
        {
            //in some operations, the file path received from the commandline does
            //not exist in the workspace or on the disk
            //(ie: update a/b/c/d.txt #123 where a/b/c is a ws whithout the parent directories
            //  -> a/b/c doesnt exist)
            //in this case, IsFileError asserts here since WkInfo isnot null
            if (mUpdateData.WkInfo != null &&
                PathHelper.IsSamePath(mUpdateData.WkInfo.ClientPath, path))
            {
                return false;
            }

            if (mUpdateData.WkTree != null)
            {
                WorkspaceTreeNode node = mUpdateData.WkTree.GetNodeForPath(path);
                if ((node != null) && (node.RevInfo != null))
                    return node.RevInfo.Type != EnumRevisionType.enDirectory;
            }

            FsNode fsNode = new FsReader().GetFsNodeFromPath(path);

            if (!fsNode.IsMissing)
                return !fsNode.IsDir;

            return true;
        }

        void InitializeUpdateOperation()
        {
            TransactionManager.Get().LockWorkspace(
                mUpdateData.WkInfo, LockingOperationType.Update);
        }

        /// <summary>
        /// Skipped entirely when wkInfo is null. The tree is saved before the workspace is
        /// unlocked. Buffered output is flushed only when the report holds no errors, and the
        /// process timer is updated in every case.
        /// </summary>
        void FinishUpdateOperation(WorkspaceInfo wkInfo)
        {
            int iStart = StatTimer.GetTime();

            try
            {
                if (wkInfo == null)
                    return;

                mUpdateData.MessageManager.NotifyUpdateFinished();

                mUpdateData.TreeHandler.SaveTree(wkInfo);

                TransactionManager.Get().UnlockWorkspace(wkInfo);

                if (mUpdateData.Report.ContainsErrors())
                    return;

                mUpdateData.MessageManager.FlushOutput();
            }
            finally
            {
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerUpdateProcess, iStart);
            }
        }

        /// <summary>
        /// Elapsed ticks since the start; for example, start 1000 and now 3500 give 2500 ms.
        /// </summary>
        int LogMetadataDownloadTime(int startTicks)
        {
            int iMetadataDownloadTime = Environment.TickCount - startTicks;

            mLog.DebugFormat("Time downloading metadata {0} ms", iMetadataDownloadTime);

            return iMetadataDownloadTime;
        }

        /// <summary>
        /// Local time is the total minus the metadata time; for example, 4000 - 2500 = 1500 ms.
        /// </summary>
        void LogLocalProcessingTime(int ticksToDownloadMetadata, int startTicks)
        {
            int allProcessTime = Environment.TickCount - startTicks;

            mLog.DebugFormat(
                "Time after all metadata processed {0} ms. Time processing locally {1} ms",
                allProcessTime, allProcessTime - ticksToDownloadMetadata);
        }

        /// <summary>
        /// A null filter is returned when cloaked items are to be updated. This matches the null
        /// cloaked-rules loader used when solving the selector.
        /// </summary>
        static ICloakedFilter BuildCloakedFilter(WorkspaceInfo wkInfo, UpdateFlags flags)
        {
            if (UpdateFlagsReader.NeedUpdateCloaked(flags))
                return null;

            return WkCloakedFilesFilter.CreateForWorkspace(
                GlobalConfig.Instance, wkInfo.ClientPath, true);
        }

        /// <summary>
        /// PreviousSolvedConflicts is null, so the merge starts without any earlier conflict
        /// resolutions.
        /// </summary>
        static MergeSource BuildMergeSource(MountPoint mount, long srcCsetId, long dstCsetId)
        {
            MergeSource src = new MergeSource();

            src.dstCsetId = dstCsetId;
            src.srcCsetId = srcCsetId;
            src.repInfo = RepositorySpecResolverProvider.Get().GetRepInfo (mount.RepSpec);

            src.PreviousSolvedConflicts = null;

            return src;
        }

        /// <summary>
        /// Rebuilt for each standard update. In multi-workspace mode it is replaced for each
        /// workspace, and error handling reads the current one.
        /// </summary>
        UpdateCommonData mUpdateData;

        readonly string mFormatString;

        UpdateReport mReport;

        XmlOutputConfig mXmlOutputConfig;

        IList mAllowedDirs;
        IList mAllowedFiles;

        IRunMergeDuringUpdate mMergeController;

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
