/*
 * Applies the merge result of each file conflict to the workspace, one conflict at a time, and
 * reports what was done. Apply resolves the workspace path, publishes progress, then calls
 * ProcessMergeFile, which either keeps the destination or downloads the contributors, runs the
 * file merge and writes its result. When a merge succeeds, FinishMergeFileConflict copies the
 * source's file-system protection, records the merged item and, in incoming-changes mode, rebases
 * the checked-out item. A single MergeProgressEventArgs instance is reused for every conflict.
 * Notify sends user messages and does nothing when no notifier is given.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.BaseCommands.Config;
using MergeProgressEventArgs = Codice.Client.Commands.MergeProgressEventArgs;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class ApplyFileConflicts
    {
        /// <summary>
        /// Outcome of Apply: the conflicts that merged, in order, and the exception that stopped
        /// the loop, if any.
        /// </summary>
        internal class Result
        {
            internal Exception Exception;
            /// <summary>
            /// Conflicts whose merge returned false, or that were discarded as not loaded, never
            /// enter this list.
            /// </summary>
            internal List<FileConflict> ProcessedFileConflicts = new List<FileConflict>();
        }

        /// <summary>
        /// Stops early on cancel or on the first exception and returns the partial result, so later
        /// conflicts are not attempted. A conflict whose merge returns false is logged and skipped,
        /// and the loop goes on.
        /// </summary>
        internal static Result Apply(
            MountPointId mountId,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            IOperationsHandler opHandler,
            IItemHandler itemHandler,
            StoreMergedChanges changesStorer,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.MergeMode mergeMode,
            List<FileConflict> fileConflicts,
            ContributorsMapping contributorsMapping,
            MergeResolutionOptions resolutionOptions,
            OperationsApplierPath operationsApplierPath,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher)
        {
            MergeProgressEventArgs e = new MergeProgressEventArgs();
            Result result = new Result();

            // One-based position in the progress text; discarded conflicts don't advance it, so
            // with 5 conflicts and the second one unloaded the last one shows as 4 of 5.
            int cnt = 1;
            // Created once and shared by every file merge in this call.
            SymbolicInfoHelper symbolicInfoHelper = new SymbolicInfoHelper(repSpec, itemHandler, wkInfo);
            FileTypeChecker ftc = new FileTypeChecker(GlobalConfig.Instance, wkInfo, true);

            foreach (FileConflict fileConflict in fileConflicts)
            {
                var path = GetFileMergePath(repSpec, operationsApplierPath, fileConflict, notifyMergeMsg);
                // The item isn't loaded in the workspace; GetFileMergePath has already notified
                // and logged it.
                if (string.IsNullOrEmpty(path))
                    continue;

                string fileResolutionType = resolutionOptions.GetMergeResolutionType(fileConflict);
                MergeContributorType fileContributorType = resolutionOptions.GetMergeContributorType(fileConflict);

                e.Current = cnt;
                e.Total = fileConflicts.Count;
                e.ProgressText = string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergingFile), cnt, fileConflicts.Count, path);
                e.FileConflict = fileConflict;
                e.Status = MergeProgressStatus.Processing;
                progressNotifier.SetProgress(e);

                // Set before the cancel check, so the solved-files tracker knows which conflict
                // was current even when the loop stops here.
                solvedFiles.SetCurrentConflict(new MergeSolvedFileConflicts.CurrentConflict(
                    mountId, fileConflict.Base.ItemId, cnt));

                // Cancel is checked after progress is published, so the conflict shown last was
                // never merged.
                if (progressNotifier.Canceled)
                    return result;

                Notify.GoingToMerge(path, notifyMergeMsg);

                cnt++;

                bool mergeFileResult = false;
                try
                {
                    mergeFileResult = ProcessMergeFile(
                        repSpec,
                        progressNotifier,
                        notifyMergeMsg,
                        fileConflict,
                        path,
                        fileResolutionType,
                        fileContributorType,
                        resolutionOptions,
                        contributorsMapping,
                        e,
                        resolutionOptions.IsInteractiveFileConflictsResolutionDisabled,
                        itemHandler,
                        symbolicInfoHelper,
                        ftc,
                        xMergeLauncher);

                    // False means the merge wasn't completed, for example an unresolved or
                    // declined merge; the file keeps its state and isn't counted as processed.
                    if (!mergeFileResult)
                    {
                        mLog.InfoFormat("Conflict item '{0}' ({1}) has not been merged",
                            fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);
                        e.ProgressText = string.Format(BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.NotMergedFile), e.Current, e.Total, path);
                        progressNotifier.SetProgress(e);
                        continue;
                    }

                    FinishMergeFileConflict(
                        wkInfo,
                        fileConflict,
                        path,
                        fileContributorType,
                        mergeMode,
                        changesStorer,
                        opHandler);

                    e.Status = MergeProgressStatus.Processed;
                    e.ProgressText = string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergedFile), e.Current, e.Total, path);
                    progressNotifier.SetProgress(e);
                }
                catch (Exception ex)
                {
                    mLog.InfoFormat("An exception was thrown merging the file '{0}' ({1}). Error: {2}",
                        fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId, ex.Message);
                    mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
                    // The exception is kept in the result and not rethrown, so the caller decides
                    // how to report it.
                    result.Exception = ex;
                    return result;
                }

                result.ProcessedFileConflicts.Add(fileConflict);
                // Marks the destination item as resolved; this only happens after a successful
                // merge and finish.
                solvedFiles.AddResolveFile(mountId, fileConflict.Dst.RevInfo.ItemId, null);

                if (notifyMergeMsg == null)
                    continue;

                notifyMergeMsg.NotifyMsg(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMsgMergeDone));
            }

            return result;
        }

        /// <summary>
        /// Returns true when the conflict is resolved and the result is written to the workspace
        /// file. Keep-destination returns at once without downloading anything, because the
        /// workspace file already holds the destination content.
        /// </summary>
        static bool ProcessMergeFile(
            RepositorySpec repSpec,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            FileConflict fileConflict,
            string filePath,
            string fileResolutionType,
            MergeContributorType fileContributorType,
            MergeResolutionOptions resolutionOptions,
            ContributorsMapping contributorsMapping,
            MergeProgressEventArgs e,
            bool bIsInteractiveFileConflictsResolutionDisabled,
            IItemHandler itemHandler,
            SymbolicInfoHelper symbolicInfoHelper,
            FileTypeChecker fileTypeChecker,
            IToolLauncher xMergeLauncher)
        {
            if (fileContributorType == MergeContributorType.KeepDestination)
            {
                TrackMergeEvent.FileConflictKeepContributorResolution(
                    repSpec, filePath, fileConflict.DstDiff.RevInfo.Type, "destination");

                mLog.InfoFormat("Keep destination for item '{0}' ({1})",
                    fileConflict.DstDiff.Path, fileConflict.DstDiff.ItemId);
                return true;
            }

            // The extension of the workspace path is passed along, presumably so temporary
            // contributor files share the file's type.
            ContributorFileDownloader downloader = new ContributorFileDownloader(
                itemHandler, repSpec, Path.GetExtension(filePath));

            try
            {
                // The workspace file itself serves as the destination contributor, so local
                // content is what gets merged.
                downloader.AddWorkspaceFileContributor(fileConflict.Dst.RevInfo, filePath);

                string mergeResult;

                MergeFile.RevisionsToMerge revisionsToMerge = MergeFile.RevisionsToMerge.FromFileConflict(
                    fileConflict,
                    filePath,
                    RevisionType.GetType(filePath, fileConflict.Dst.RevInfo.Type, fileTypeChecker),
                    contributorsMapping,
                    downloader,
                    symbolicInfoHelper,
                    e);

                // A failed or declined merge returns false before anything is written to the
                // workspace file.
                if (!MergeFile.TryMergeFile(
                        repSpec,
                        revisionsToMerge,
                        filePath,
                        fileResolutionType,
                        fileContributorType,
                        resolutionOptions,
                        bIsInteractiveFileConflictsResolutionDisabled,
                        downloader,
                        xMergeLauncher,
                        out mergeResult))
                    return false;

                return MergeFileResultApplier.ApplyResult(
                    mergeResult,
                    filePath,
                    fileConflict.Dst.RevInfo.Type,
                    notifyMergeMsg);
            }
            finally
            {
                // Runs on success, on false and on exception, so downloaded contributor files
                // don't outlive the merge.
                downloader.CleanTmpFiles();
            }
        }

        /// <summary>
        /// Returns the workspace path of the conflict's source, or null after notifying and logging
        /// when the item isn't loaded in this workspace.
        /// </summary>
        static string GetFileMergePath(RepositorySpec repSpec, OperationsApplierPath operationsApplierPath,
            FileConflict fileConflict, ApplyMerge.INotifyMessage notifyMergeMsg)
        {
            string path = operationsApplierPath.GetDiffWkPath(fileConflict.Src);

            if (!string.IsNullOrEmpty(path))
                return path;

            Notify.DiscardedNotLoadedItem(fileConflict.SrcDiff, repSpec, notifyMergeMsg);

            mLog.InfoFormat("Discarded conflict item '{0}' ({1}) because it is not loaded",
                fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);

            return null;
        }

        /// <summary>
        /// Called only after ProcessMergeFile returned true.
        /// </summary>
        static void FinishMergeFileConflict(
            WorkspaceInfo wkInfo, 
            FileConflict fileConflict, 
            string path,
            MergeContributorType fileContributorType,
            ApplyMerge.MergeMode mergeMode,
            StoreMergedChanges changesStorer,
            IOperationsHandler opHandler)
        {
            // With keep-destination the file keeps its own protection; otherwise the source
            // protection is applied to disk and also registered as a pending operation.
            if (fileContributorType != MergeContributorType.KeepDestination)
            {
                BaseServices.SetItemFSProtection(
                    path, false, fileConflict.Src.ItemFSProtection, true);
                opHandler.OpSetItemFsProtection(
                    new string[] { path }, new int[] { fileConflict.Src.ItemFSProtection });
            }

            // Recorded for every merged conflict, keep-destination included, linking the
            // destination item to the source revision id.
            changesStorer.MergedItem(fileConflict.Dst.ItemId, fileConflict.Src.RevInfo.Id);

            // Only when incoming changes are applied is the checked-out item rebased onto the
            // source revision.
            if (mergeMode == ApplyMerge.MergeMode.ApplyIncomingChanges)
            {
                opHandler.OpRebaseCheckedOutItem(
                    wkInfo, fileConflict.Src.RevInfo, path);
            }

            mLog.InfoFormat("Conflict item '{0}' ({1}) has been merged",
                fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }

    /// <summary>
    /// Pairs a file conflict with its workspace path.
    /// </summary>
    internal class FileConflictWithPath
    {
        internal FileConflict Conflict;
        internal string Path;

        internal FileConflictWithPath(string path, FileConflict conflict)
        {
            Path = path;
            Conflict = conflict;
        }
    }

    /// <summary>
    /// Each helper returns without doing anything when the notifier is null, so callers may pass
    /// null to run silently.
    /// </summary>
    internal static class Notify
    {
        internal static void DiscardedNotLoadedItem(
            Difference srcDiff, RepositorySpec repSpec, ApplyMerge.INotifyMessage notifier)
        {
            if (notifier == null)
                return;

            // Falls back to the item id when the diff has no path, so the message always names the
            // item.
            notifier.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DiscardedMergeFormat),
                srcDiff.Path == null || srcDiff.Path == string.Empty
                    ? srcDiff.ItemId.ToString() : srcDiff.Path,
                GetDiffChangeset.Get(srcDiff, repSpec),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DiscardedMergeNotloaded)));
        }

        internal static void MultipleLinkTargets(string path, ApplyMerge.INotifyMessage notifier)
        {
            if (notifier == null)
                return;

            string msg = string.Format(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MergeResultMultipleLinkTargets), path);

            // Raw errors carry an "ERROR" tag plus the message as arguments.
            notifier.NotifyRawError(msg, new object[] { "ERROR", msg });
        }

        internal static void CantLocateItemHandler(ApplyMerge.INotifyMessage notifier)
        {
            if (notifier == null)
                return;

            string msg = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorNotLocateItemhandler);
            notifier.NotifyRawError(msg, new object[] { "ERROR", msg });
        }

        internal static void GoingToMerge(string path, ApplyMerge.INotifyMessage notifier)
        {
            if (notifier == null)
                return;

            // The "DO_MERGE" tag and the path travel with the message so the receiver can tell
            // which file is about to be merged.
            notifier.NotifyMerge(
                string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMsgMergeGoingtomerge), path),
                new object[] { "DO_MERGE", path });
        }
    }
}
