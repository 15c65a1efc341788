/*
 * Resolves the file conflicts of a merge that runs without a workspace, walking the tree of mounts
 * from the root. At each mount it first recurses into the writable xlink conflicts, then merges
 * that mount's own file conflicts. Each conflict is merged by MergeFile.TryMergeFile from
 * contributor files downloaded to temp files. The path of each successful result is recorded in
 * the shared MergeSolvedFileConflicts, keyed by mount id and destination item id, and conflicts
 * already recorded there are skipped. Progress goes through an optional notifier whose handler can
 * cancel, and the overall result is false if any conflict stays unsolved.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    public static class MergeToFileConflictResolver
    {
        /// <summary>
        /// Entry point: starts the recursion at the not-loaded root mount built from the source
        /// repository info, so paths at the top level have no xlink prefix.
        /// </summary>
        public static bool TrySolveMergeToFileConflicts(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeResolutionOptions resolutionOptions,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            MergeToFileTypeChecker fileTypeChecker,
            IProgressNotifier progressNotifier)
        {
            return TrySolveMountFileConflicts(
                MountPointWithPath.BuildNotLoadedRootMountPoint(mergeSource.repInfo),
                mergeSource,
                mergeResult,
                resolutionOptions,
                solvedFiles,
                xMergeLauncher,
                fileTypeChecker,
                progressNotifier);
        }

        /// <summary>
        /// Returns true only when every xlink subtree and every file conflict of this mount got
        /// solved. A failure never stops the walk, so sibling xlinks and this mount's files are
        /// still attempted. The final combination uses a non-short-circuit &amp;, so file conflicts
        /// are merged even when an xlink already failed.
        /// </summary>
        static bool TrySolveMountFileConflicts(
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeResolutionOptions resolutionOptions,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            MergeToFileTypeChecker fileTypeChecker,
            IProgressNotifier progressNotifier)
        {
            bool bResult = true;
            foreach (ClientWritableXlinkConflict xlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                // An unresolved xlink conflict, or one with no merge source, cannot be descended
                // into. It marks the whole result as failed, but the other xlinks are still
                // processed.
                if (!xlinkConflict.IsResolved() || xlinkConflict.XlinkMergeSource == null)
                {
                    // so we cannot compute the xlinks merges at all
                    // this happens for example for circular xlinks
                    bResult = false;
                    continue;
                }

                // The xlink's mount is derived from the parent mount, so nested xlinks get nested
                // mount ids and full paths.
                MountPointWithPath xlinkMount = XlinkMountPointBuilder
                    .BuildXlinkMountPointWithServerPath(xlinkConflict, mount);

                // The subset result is preferred over the full xlink merge result when it is
                // present.
                if (TrySolveMountFileConflicts(
                        xlinkMount, 
                        xlinkConflict.XlinkMergeSource,
                        xlinkConflict.XlinkMergeSubSetResult != null ? 
                            xlinkConflict.XlinkMergeSubSetResult : xlinkConflict.XlinkMergeResult,
                        resolutionOptions, 
                        solvedFiles,
                        xMergeLauncher, 
                        fileTypeChecker, 
                        progressNotifier))
                {
                    continue;
                }

                bResult = false;
            }

            // once xlink are merged, merge the FileConflicts
            return bResult & TrySolveFileConflicts(
                mount,
                mergeResult.ResultConflicts.FileConflicts,
                resolutionOptions,
                ContributorsMapping.Create(mergeSource, mergeResult),
                solvedFiles,
                xMergeLauncher,
                fileTypeChecker,
                progressNotifier);
        }

        static bool TrySolveFileConflicts(
            MountPointWithPath mount,
            MergeConflictArray fileConflicts,
            MergeResolutionOptions resolutionOptions,
            ContributorsMapping contributorsMapping,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            MergeToFileTypeChecker fileTypeChecker,
            IProgressNotifier progressNotifier)
        {
            // No conflicts means success: no progress events are sent and no server connection is
            // opened.
            if (fileConflicts.Count == 0)
                return true;

            // One event-args object is reused for the whole mount. Current counts every conflict,
            // including skipped ones. Example: with 3 conflicts where the 2nd is already solved,
            // the progress texts read 1/3 and then 3/3.
            MergeProgressEventArgs mergeProgressEventArgs = new MergeProgressEventArgs();

            mergeProgressEventArgs.Current = 0;
            mergeProgressEventArgs.Total = fileConflicts.Count;

            // The item handler and symbolic info helper are created once per mount for the mount's
            // server and shared by all of its conflicts.
            IItemHandler iItemHandler = CmConnection.Get().GetItemHandler(mount.RepSpec.Server);

            SymbolicInfoHelper symbolicInfoHelper = null;
            symbolicInfoHelper = new SymbolicInfoHelper(
                mount.RepSpec,
                iItemHandler,
                null);

            bool bResult = true;
            foreach (FileConflict fileConflict in fileConflicts)
            {
                mergeProgressEventArgs.Current++;

                // The key here (Mount.Id plus destination item id) is the same one written by
                // AddResolveFile below and checked by the pending-conflicts checker.
                if (solvedFiles.IsResolved(mount.Mount.Id, fileConflict.Dst.RevInfo.ItemId))
                    continue;

                mergeProgressEventArgs.ProgressText = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MergingFile),
                    mergeProgressEventArgs.Current, mergeProgressEventArgs.Total,
                    mount.GetFullCmPath(fileConflict.Dst.Path));

                mergeProgressEventArgs.FileConflict = fileConflict;

                mergeProgressEventArgs.Status = MergeProgressStatus.Processing;

                SetProgress(progressNotifier, mergeProgressEventArgs);

                // Records which conflict is in progress, using the mount id, the base item id and
                // the 1-based position.
                solvedFiles.SetCurrentConflict(new MergeSolvedFileConflicts.CurrentConflict(
                    mount.Id,
                    fileConflict.Base.ItemId,
                    mergeProgressEventArgs.Current));

                // Cancel is read after the notifier has seen the Processing event, so a handler
                // can set it. Returning false abandons all remaining conflicts of this mount
                // without recording them.
                if (mergeProgressEventArgs.Cancel)
                    return false;

                string resultFile;
                if (!TrySolveFileConflict(
                    mount, 
                    fileConflict, 
                    mergeProgressEventArgs, 
                    resolutionOptions, 
                    contributorsMapping,
                    symbolicInfoHelper, 
                    xMergeLauncher, 
                    fileTypeChecker, 
                    progressNotifier,
                    iItemHandler,
                    out resultFile))
                {
                    // A failed merge leaves the conflict unrecorded, so later checks still see it
                    // as pending; the loop goes on with the next conflict.
                    bResult = false;
                    continue;
                }

                solvedFiles.AddResolveFile(
                    mount.Mount.Id, fileConflict.Dst.RevInfo.ItemId, resultFile);
            }
            return bResult;
        }

        /// <summary>
        /// Merges one conflict and returns the merged file path through resultFile. Whatever the
        /// outcome, temp files are cleaned and a Processed event is sent.
        /// </summary>
        static bool TrySolveFileConflict(
            MountPointWithPath mount,
            FileConflict fileConflict,
            MergeProgressEventArgs e,
            MergeResolutionOptions resolutionOptions,
            ContributorsMapping contributorsMapping,
            SymbolicInfoHelper symbolicInfoHelper,
            IToolLauncher xMergeLauncher,
            MergeToFileTypeChecker fileTypeChecker,
            IProgressNotifier progressNotifier,
            IItemHandler itemHandler,
            out string resultFile)
        {
            string path = mount.GetFullCmPath(fileConflict.Dst.Path);

            string mergeResolutionType = 
                resolutionOptions.GetMergeResolutionType(fileConflict);

            MergeContributorType mergeContributorType = 
                resolutionOptions.GetMergeContributorType(fileConflict);

            // Temp files get the extension of the conflict's path, so the merge tools see the same
            // file kind.
            ContributorFileDownloader contributorFileDownloader =
                new ContributorFileDownloader(
                    itemHandler, mount.RepSpec, Path.GetExtension(path));

            try
            {
                // The file type from the checker can turn a text revision into binary, or the
                // reverse, before the merge picks its strategy.
                MergeFile.RevisionsToMerge revisionsToMerge =
                    MergeFile.RevisionsToMerge.FromFileConflict(
                        fileConflict, path,
                        fileTypeChecker.GetFileType(path, fileConflict.Dst.RevInfo.Type),
                        contributorsMapping, contributorFileDownloader,
                        symbolicInfoHelper, e);

                // The interactive-disabled flag is passed so the merge can decide whether to
                // launch the external tool through xMergeLauncher.
                if (!MergeFile.TryMergeFile(
                    mount.RepSpec,
                    revisionsToMerge,
                    path,
                    mergeResolutionType,
                    mergeContributorType,
                    resolutionOptions,
                    resolutionOptions.IsInteractiveFileConflictsResolutionDisabled,
                    contributorFileDownloader,
                    xMergeLauncher,
                    out resultFile))
                {
                    mLog.InfoFormat(
                        "Conflict file '{0}' ({1}) has not been merged",
                        path,
                        fileConflict.SrcDiff.ItemId);
                    return false;
                }

                // Marking the result file as preserved keeps CleanTmpFiles in the finally block
                // from deleting it, because solvedFiles will hold its path.
                contributorFileDownloader.PreserveTmpFile(resultFile);
                return true;
            }
            finally
            {
                // This runs on success, failure and exception, so temp files never outlive the
                // call and the notifier always gets the Processed status.
                contributorFileDownloader.CleanTmpFiles();
                e.Status = MergeProgressStatus.Processed;
                SetProgress(progressNotifier, e);
            }
        }

        /// <summary>
        /// The notifier is optional, and a null notifier just disables progress reporting.
        /// </summary>
        static void SetProgress(IProgressNotifier progressNotifier, MergeProgressEventArgs e)
        {
            if (progressNotifier == null) return;
            progressNotifier.SetProgressElement(e);
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }

    /// <summary>
    /// Lets the configured file-type rules override whether a text or binary revision is merged as
    /// text or as binary.
    /// </summary>
    public class MergeToFileTypeChecker
    {
        readonly string mWkPah;
        readonly FileTypeChecker mFileTypeChecker;

        public MergeToFileTypeChecker(WorkspaceInfo currenWkInfo, bool bAllowDownloadGlobalConfigFromServer)
        {
            // Without a workspace, the repository path is matched as it is instead of being mapped
            // to a local path.
            mWkPah = currenWkInfo == null ? null : currenWkInfo.ClientPath;
            mFileTypeChecker = new FileTypeChecker(
                GlobalConfig.Instance, currenWkInfo, bAllowDownloadGlobalConfigFromServer);
        }

        internal EnumRevisionType GetFileType(string cmPath, EnumRevisionType revType)
        {
            // Only text and binary revisions are reclassified; directories, symlinks and other
            // types pass through unchanged.
            if (revType != EnumRevisionType.enBinaryFile && 
                revType != EnumRevisionType.enTextFile)
                return revType;

            string wkPath = mWkPah == null ? cmPath : WorkspacePath.GetWorkspacePathFromCmPath(
                mWkPah, cmPath, Path.DirectorySeparatorChar);

            // The rules are matched on the full path, file name and extension. Example: an
            // enTextFile revision whose path matches a Binary rule returns enBinaryFile. When no
            // rule matches, the revision type is kept.
            switch (mFileTypeChecker.GetMatchedType(wkPath, Path.GetFileName(wkPath), Path.GetExtension(wkPath)))
            {
                case FileType.Binary:
                    return EnumRevisionType.enBinaryFile;
                case FileType.Text:
                    return EnumRevisionType.enTextFile;
                default:
                    return revType;
            }
        }
    }
}
