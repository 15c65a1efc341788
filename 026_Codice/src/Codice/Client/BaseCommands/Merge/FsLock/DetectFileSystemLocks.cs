/*
 * Before a merge changes the workspace, this code collects the file and directory paths the merge
 * will move, delete or overwrite, and throws if any of them is held by another process. Check is
 * the entry point. CalculatePaths walks the solved directory conflicts, the merge result and,
 * recursively, each writable xlink's nested merge, filling two dictionaries that act as path sets.
 * Each path is then probed: files with a platform-specific open-or-attribute test, directories
 * with a rename-and-restore test. Locked paths are sorted, up to ten existing files are annotated
 * with their owning process, and the list becomes the exception message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using static Codice.CM.Common.Merge.MergePathResolver;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Merge.FsLock
{
    /// <summary>
    /// Holds no state apart from the logger; all data flows through Check's parameters and locals.
    /// </summary>
    public static class DetectFileSystemLocks
    {
        /// <summary>
        /// Returns without action when the check is off in client config, when there is no conflict
        /// data, or when the workspace is dynamic. Otherwise it either returns or throws an
        /// Exception whose message is the localized PathsFsLocked text, a blank line, and one
        /// workspace-relative path per line. solvedConflicts may be null, but wkTreeHandler is used
        /// before any path is calculated, so it must be set.
        /// </summary>
        public static void Check(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            CM.Common.MergeResult mergeResult,
            IList solvedConflicts,
            MergeResolutionOptions resolutionOptions,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            if (!ClientConfig.Get(
                ).GetClientConfigData(
                ).IsFileSystemLocksCheckBeforeMergeEnabled())
                return;

            if (mergeResult == null ||
                mergeResult.ResultConflicts == null)
                return;

            if (IsDynamicWorkspace.Check(wkInfo))
                return;

            // Milliseconds from TickCount, used only for the timing debug message after the
            // probes.
            int time = Environment.TickCount;

            // Both dictionaries are used as sets: every value stored is null, and the keys dedupe
            // paths reported by several diffs or by nested xlink merges.
            Dictionary<string, object> filesToCheck =
                new Dictionary<string, object>();
            Dictionary<string, object> directoriesToCheck =
                new Dictionary<string, object>();

            WorkspaceXlinkList wkXlinks =
                wkTreeHandler.GetWorkspaceXlinks(wkInfo);

            // A failure while calculating is logged and swallowed, so it never blocks the merge;
            // any paths added before the failure are still probed.
            try
            {
                CalculatePaths.Calculate(
                    wkInfo,
                    mount,
                    mergeResult,
                    solvedConflicts,
                    resolutionOptions,
                    wkTreeHandler,
                    wkXlinks,
                    filesToCheck,
                    directoriesToCheck);
            }
            catch (Exception e)
            {
                mLog.WarnFormat(
                    "Paths cannot be calculated (to check if they are used by another process). Error: {0}",
                    e.Message);
                mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, e.StackTrace);
            }

            // Nothing the merge would touch, so there is nothing to probe.
            if (filesToCheck.Count == 0 && directoriesToCheck.Count == 0)
                return;

            List<string> lockedPaths = new List<string>();

            foreach (string path in filesToCheck.Keys)
            {
                // Keys are repository-style paths. They are turned into absolute workspace paths
                // before touching the disk, and the absolute form is what gets collected.
                string wkPath = GetWorkspacePath(wkInfo.ClientPath, path);
                if (!IsFileLocked(wkPath))
                    continue;

                lockedPaths.Add(wkPath);
            }

            foreach (string path in directoriesToCheck.Keys)
            {
                string wkPath = GetWorkspacePath(wkInfo.ClientPath, path);
                if (!IsDirectoryLocked(wkPath))
                    continue;

                lockedPaths.Add(wkPath);
            }

            mLog.DebugFormat("Time checking the fs locks: {0} ms",
                Environment.TickCount - time);

            if (lockedPaths.Count == 0)
                return;

            // Sorting fixes the order of the message and decides which ten files get process
            // details.
            lockedPaths.Sort();

            // Returns either the same list or a new one in which some entries end with a " (used
            // by ...)" suffix.
            lockedPaths = DecorateFilesWithLockingProcess
                .Decorate10FirstFiles(lockedPaths);

            StringBuilder paths = new StringBuilder();

            // Two line breaks separate the localized text from the path list.
            paths.AppendLine();
            paths.AppendLine();

            foreach (string lockedPath in lockedPaths)
                paths.AppendLine(
                    WorkspacePath.GetWorkspaceRelativePath(
                        wkInfo.ClientPath, lockedPath));

            throw new Exception(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PathsFsLocked) +
                paths);
        }

        /// <summary>
        /// Dispatches on the running OS; any platform that is neither Windows nor macOS takes the
        /// Linux probe.
        /// </summary>
        static bool IsFileLocked(string path)
        {
            if (PlatformIdentifier.IsWindows())
                return IsFileLockedInWindows(path);

            if (PlatformIdentifier.IsMac())
                return IsFileLockedInMac(path);

            return IsFileLockedInLinux(path);
        }

        /// <summary>
        /// Opening for write fails when another handle conflicts with it, and the stream is closed
        /// at once. On failure, a missing file counts as not locked, and only an IOException
        /// carrying a sharing or lock error counts as locked. Any other error is logged and
        /// reported as not locked, which lets the merge go on.
        /// </summary>
        static bool IsFileLockedInWindows(string path)
        {
            try
            {
                using (FileStream tracker = new FileStream(
                    path, FileMode.Open, FileAccess.Write))
                {
                }

                return false;
            }
            catch (Exception ex)
            {
                if (!File.Exists(path))
                    return false;

                if (ex is IOException && ExceptionCausedByFileLockInWindows(ex))
                {
                    mLog.DebugFormat("The file '{0}' is locked. Error: {1}",
                        path, ex.Message);
                    return true;
                }

                mLog.DebugFormat(
                    "The locked file check failed for path '{0}'. Error: {1}",
                    path, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Only UnauthorizedAccessException is read as a sign of a lock here. If the file is not
        /// read-only, the denial can't come from that flag, so the file counts as locked. If it is
        /// read-only, a second probe that clears the flag decides.
        /// </summary>
        static bool IsFileLockedInMac(string path)
        {
            try
            {
                using (new FileStream(
                    path, FileMode.Open, FileAccess.Write))
                {
                }
                return false;
            }
            catch (Exception ex)
            {
                if (!File.Exists(path))
                    return false;

                if (ex is UnauthorizedAccessException)
                {
                    if (!BaseServices.IsReadOnly(path))
                    {
                        mLog.DebugFormat("The file '{0}' is locked. Error: {1}",
                            path, ex.Message);
                        return true;
                    }

                    if (CheckFileIsLockedByTryingToChangeReadOnlyModeOnMac(path))
                    {
                        mLog.DebugFormat("The file '{0}' is locked. Error: {1}",
                            path, ex.Message);
                        return true;
                    }

                    return false;
                }

                mLog.DebugFormat(
                    "The locked file check failed for path '{0}'. Error: {1}",
                    path, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Unlike the Windows probe, a successful write open is not enough here: the file is also
        /// reported locked when its attributes can't be toggled. The catch mirrors the macOS rules,
        /// except that a read-only file is judged by CanModifyAttributes rather than by clearing
        /// the flag.
        /// </summary>
        static bool IsFileLockedInLinux(string path)
        {
            try
            {
                using (new FileStream(
                    path, FileMode.Open, FileAccess.Write))
                {
                }

                return !CanModifyAttributes(path);
            }
            catch (Exception ex)
            {
                if (!File.Exists(path))
                    return false;

                if (ex is UnauthorizedAccessException)
                {
                    if (!BaseServices.IsReadOnly(path))
                    {
                        mLog.DebugFormat("The file '{0}' is locked. Error: {1}",
                            path, ex.Message);
                        return true;
                    }

                    return !CanModifyAttributes(path);
                }

                mLog.DebugFormat(
                    "The locked file check failed for path '{0}'. Error: {1}",
                    path, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Flips the ReadOnly bit one way and then writes back the original attributes, so a
        /// successful probe leaves the file as it was. Example: Archive|ReadOnly is set to Normal,
        /// then restored to Archive|ReadOnly. Only UnauthorizedAccessException is caught, meaning
        /// false; other exceptions reach the caller.
        /// </summary>
        static bool CanModifyAttributes(string path)
        {
            try
            {
                FileAttributes previousAttributes = File.GetAttributes(path);
                if ((previousAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }
                else
                {
                    File.SetAttributes(path, FileAttributes.ReadOnly);
                }

                File.SetAttributes(path, previousAttributes);

                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                mLog.DebugFormat("The file '{0}' is locked. Error: {1}", path, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Called only for a read-only file that refused a write open. If clearing the flag has no
        /// effect, the file counts as locked. Otherwise ReadOnly is set back, restoring its earlier
        /// state, and the file counts as unlocked. An exception also means not locked.
        /// </summary>
        static bool CheckFileIsLockedByTryingToChangeReadOnlyModeOnMac(string path)
        {
            try
            {
                File.SetAttributes(path, FileAttributes.Normal);

                if (BaseServices.IsReadOnly(path))
                    return true;

                File.SetAttributes(path, FileAttributes.ReadOnly);
                return false;
            }
            catch (Exception e)
            {
                mLog.DebugFormat(
                    "The locked file check failed for path '{0}'. Error: {1}",
                    path, e.Message);
                return false;
            }
        }

        static bool ExceptionCausedByFileLockInWindows(Exception exception)
        {
            // https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
            int win32ErrorCode = Marshal.GetHRForException(exception) & 0xFFFF;

            // An HRESULT built from a Win32 error keeps that code in its low 16 bits; for example,
            // 0x80070020 & 0xFFFF gives 32. The two accepted codes are the Win32 sharing-violation
            // and lock-violation errors.
            return win32ErrorCode == 32 ||
                win32ErrorCode == 33;
        }

        /// <summary>
        /// Probes by renaming the directory to a fresh sibling name and straight back. If both
        /// moves succeed it is not locked, and the tree ends up at its original path.
        /// </summary>
        static bool IsDirectoryLocked(string path)
        {
            string tmpPath = null;
            try
            {
                tmpPath = GetTmpPath(path, true);
                Directory.Move(path, tmpPath);
                Directory.Move(tmpPath, path);
                return false;
            }
            catch (Exception ex)
            {
                // The rename back failed, so the directory is held and is put back where it was.
                if (tmpPath != null && !Directory.Exists(path) && Directory.Exists(tmpPath))
                {
                    try
                    {
                        Directory.Move(tmpPath, path);
                    }
                    catch (Exception restoreEx)
                    {
                        mLog.DebugFormat(
                            "The directory '{0}' cannot be renamed back from '{1}'. Error: {2}",
                            path, tmpPath, restoreEx.Message);
                    }

                    mLog.DebugFormat("The directory '{0}' is locked. Error: {1}",
                        path, ex.Message);
                    return true;
                }

                // Reached when the first move, or building the temporary name, failed; a directory
                // that does not exist is not reported.
                if (!Directory.Exists(path))
                    return false;

                // Rename failures of these two kinds count as a lock; anything else is logged and
                // reported as not locked.
                if (ex is IOException || ex is UnauthorizedAccessException)
                {
                    mLog.DebugFormat("The directory '{0}' is locked. Error: {1}",
                        path, ex.Message);
                    return true;
                }

                mLog.DebugFormat(
                    "The locked directory check failed for path '{0}'. Error: {1}",
                    path, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Builds a sibling path by appending a short GUID to the name, and retries until nothing
        /// of the given kind exists there (a directory when bIsDir, otherwise a file). Keeping the
        /// same parent makes the later move a plain rename.
        /// </summary>
        static string GetTmpPath(string path, bool bIsDir)
        {
            string tmpParent = Path.GetDirectoryName(path);
            string name = Path.GetFileName(path);

            string result = null;
            bool bExists = true;
            do
            {
                result = Path.Combine(tmpParent, GetTmpName(name));
                bExists = bIsDir ? Directory.Exists(result) : File.Exists(result);
            }
            while (bExists);

            return result;
        }

        static string GetTmpName(string name)
        {
            // Each call draws a new GUID, so every retry in GetTmpPath tries a different name.
            return name + Codice.Utils.ShortGuid.Get(Guid.NewGuid());
        }

        static string GetWorkspacePath(string wkPath, string cmPath)
        {
            // Maps a repository path onto the workspace root using the local directory separator.
            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkPath,
                cmPath,
                Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Shared by all probes: lock results go to debug level, and a failed path calculation is
        /// logged as a warning.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Merge");

        internal static class CalculatePaths
        {
            /// <summary>
            /// Solved directory conflicts are gathered first, then the merge's own moves, deletes,
            /// source-modified files and file conflicts. Each diff is then routed: no revision info
            /// or a directory revision goes to directoriesToCheck, symlinks are skipped, and
            /// everything else goes to filesToCheck. mergeResult.ResultConflicts must be non-null,
            /// because its xlink conflicts are iterated.
            /// </summary>
            internal static void Calculate(
                WorkspaceInfo wkInfo,
                MountPointWithPath mount,
                CM.Common.MergeResult mergeResult,
                IList solvedConflicts,
                MergeResolutionOptions resolutionOptions,
                IWorkspaceTreeHandler wkTreeHandler,
                WorkspaceXlinkList xlinks,
                Dictionary<string, object> filesToCheck,
                Dictionary<string, object> directoriesToCheck)
            {
                List<CM.Common.Merge.Difference> diffs = new List<CM.Common.Merge.Difference>();

                GetDiffsFromSolvedConflicts(solvedConflicts, diffs);

                GetDiffsFromMergeResult(
                    mergeResult.ResultConflicts, resolutionOptions, diffs);

                WorkspaceNodeFinder wnFinder =
                    MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                        wkInfo, mount, wkTreeHandler);

                foreach (CM.Common.Merge.Difference diff in diffs)
                {
                    // The recorded path may no longer belong to the item in the workspace; then
                    // the item id is used to look up its current path. A null result means the
                    // item can't be found there, so it is skipped.
                    string path = GetValidPath(diff.Path, diff.ItemId, wnFinder);
                    if (path == null)
                        continue;

                    if (diff.RevInfo == null ||
                        diff.RevInfo.Type == CM.Common.EnumRevisionType.enDirectory)
                    {
                        directoriesToCheck[path] = null;
                        continue;
                    }

                    if (diff.RevInfo.Type == CM.Common.EnumRevisionType.enSymLink)
                        continue;

                    filesToCheck[path] = null;
                }

                // Each writable xlink with a nested result is resolved to its workspace xlink,
                // keyed by xlink GUID and parent mount id. It is then recursed into with that
                // xlink as the mount, filling the same sets; xlinks missing from the workspace are
                // skipped.
                foreach (ClientWritableXlinkConflict wXlinkConflict
                    in mergeResult.ResultConflicts.WritableXlinkConflicts)
                {
                    if (wXlinkConflict.XlinkMergeResult == null)
                        continue;

                    if (wXlinkConflict.XlinkMergeResult.ResultConflicts == null)
                        continue;

                    WorkspaceXlink xlink = xlinks.GetById(
                        MountPointId.BuildForXlink(
                            GetXlinkIdFromConflict(wXlinkConflict),
                            mount.Mount.Id));

                    if (xlink == null)
                        continue;

                    MountPointWithPath nextMount = new MountPointWithPath(
                        xlink.MountId, xlink.RepSpec, xlink.Path);

                    Calculate(
                        wkInfo,
                        nextMount,
                        wXlinkConflict.XlinkMergeResult,
                        wXlinkConflict.ResolvedConflicts,
                        resolutionOptions,
                        wkTreeHandler,
                        xlinks,
                        filesToCheck,
                        directoriesToCheck);
                }
            }

            /// <summary>
            /// Adds every move, every delete and every source-modified file, plus the destination
            /// diff of each file conflict, except conflicts whose resolution keeps the destination.
            /// </summary>
            static void GetDiffsFromMergeResult(
                CM.Common.Merge.MergeTreeResult merge,
                MergeResolutionOptions resolutionOptions,
                List<CM.Common.Merge.Difference> diffs)
            {
                if (merge == null)
                    return;

                CM.Common.Merge.Difference diff;

                foreach (CM.Common.Merge.DiffMoved diffMoved in merge.MovesToApply)
                {
                    diff = diffMoved;
                    diffs.Add(diff);
                }

                foreach (CM.Common.Merge.DiffChanged diffChanged in merge.DeletesToApply)
                {
                    diff = diffChanged;
                    diffs.Add(diff);
                }

                foreach (CM.Common.Merge.MergeConflict conflict in merge.FilesModifiedOnSource)
                    diffs.Add(conflict.SrcDiff);

                foreach (CM.Common.Merge.FileConflict fileConflict in merge.FileConflicts)
                {
                    if (resolutionOptions.GetMergeContributorType(fileConflict) ==
                        MergeContributorType.KeepDestination)
                        continue;

                    diffs.Add(fileConflict.DstDiff);
                }
            }

            /// <summary>
            /// For each solved directory conflict, its operations are first merged into one diff;
            /// if that diff is a move or delete, it alone stands for the conflict. Otherwise the
            /// apply operations that move or delete, and the undo operations that move or add, are
            /// added. An element that is not a DirectoryConflict makes the typed foreach throw
            /// InvalidCastException, which Check logs.
            /// </summary>
            static void GetDiffsFromSolvedConflicts(
                IList solvedConflicts, List<CM.Common.Merge.Difference> diffs)
            {
                if (solvedConflicts == null || solvedConflicts.Count == 0)
                    return;

                CM.Common.Merge.Difference diffOperation;
                CM.Common.Merge.Difference diff;

                foreach (CM.Common.Merge.DirectoryConflict dirConflict in solvedConflicts)
                {
                    diffOperation = CM.Common.Merge.OperationsMerger.
                        MergeConflictOperations(dirConflict);

                    if (HasToCheckDiffToApply(diffOperation))
                    {
                        diffs.Add(diffOperation);
                        continue;
                    }

                    foreach (CM.Common.Merge.Difference diffIter in
                        dirConflict.GetOperationsToApply())
                    {
                        diff = diffIter;

                        if (!HasToCheckDiffToApply(diff))
                            continue;

                        diffs.Add(diff);
                    }

                    foreach (CM.Common.Merge.Difference diffIter in
                        dirConflict.GetOperationsToUndo())
                    {
                        diff = diffIter;

                        if (!HasToCheckDiffToUndo(diff))
                            continue;

                        diffs.Add(diff);
                    }
                }
            }

            static bool HasToCheckDiffToApply(CM.Common.Merge.Difference diff)
            {
                if (diff == null)
                    return false;

                // make folder ---> not necessary to check locks
                // Move without content change ----> necessary to check locks
                return (diff.Status == CM.Common.Merge.Difference.DiffNodeStatus.Moved ||
                    diff.Status == CM.Common.Merge.Difference.DiffNodeStatus.Deleted);
            }

            /// <summary>
            /// The mirror of the apply rule: Added takes the place of Deleted, and null is never
            /// checked.
            /// </summary>
            static bool HasToCheckDiffToUndo(CM.Common.Merge.Difference diff)
            {
                if (diff == null)
                    return false;

                return (diff.Status == CM.Common.Merge.Difference.DiffNodeStatus.Moved ||
                    diff.Status == CM.Common.Merge.Difference.DiffNodeStatus.Added);
            }

            static string GetValidPath(
                string cmPath, object itemId, IPathFinder finder)
            {
                // Keeps cmPath when the finder confirms it still belongs to itemId; otherwise asks
                // for the item's current path, which may be null.
                return finder.IsValidPathForItem(cmPath, itemId) ?
                    cmPath : finder.GetItemPath(itemId);
            }

            static Guid GetXlinkIdFromConflict(CM.Common.Merge.WritableXlinkConflict wXlinkConflict)
            {
                // Guid of the nested mounts is the same in src and dst mounts.
                return wXlinkConflict.IsCopyMerge ?
                    wXlinkConflict.Src.Xlink.GUID :
                    wXlinkConflict.Dst.Xlink.GUID;
            }
        }

        /// <summary>
        /// Annotates locked paths with the process holding them, limited to the first ten entries
        /// that exist as files.
        /// </summary>
        internal static class DecorateFilesWithLockingProcess
        {
            /// <summary>
            /// Example: for [d/dir, d/a.txt, d/b.txt] where only the .txt paths are files, files is
            /// [d/a.txt, d/b.txt]. The directory passes through untouched, and each file gets a
            /// suffix if a process was found for it. With no existing files, or a null process
            /// list, the input list is returned as is.
            /// </summary>
            internal static List<string> Decorate10FirstFiles(List<string> paths)
            {
                List<string> files = new List<string>();

                foreach (string path in paths)
                {
                    string existingPath = path;

                    if (File.Exists(existingPath))
                        files.Add(existingPath);

                    // Stops after ten files, so later locked files are listed without process
                    // details.
                    if (files.Count == 10)
                        break;
                }

                if (files.Count == 0)
                    return paths;

                List<CalculateLockingProcesses.ProcessInfo> calculatedProcesses = 
                    CalculateLockingProcesses.Calculate(files);

                if (calculatedProcesses == null)
                    return paths;

                List<string> result = new List<string>();

                foreach (string path in paths)
                {
                    string existingPath = path;

                    // files and calculatedProcesses are read in parallel, so the position in files
                    // picks the process entry. Directories and files past the first ten give -1
                    // and are kept unchanged.
                    int index = files.IndexOf(existingPath);

                    if (index == -1)
                    {
                        result.Add(existingPath);
                        continue;
                    }

                    CalculateLockingProcesses.ProcessInfo processInfo = calculatedProcesses[index];

                    if (processInfo == null)
                    {
                        result.Add(existingPath);
                        continue;
                    }

                    result.Add(existingPath + GetProcessInfo(processInfo));
                }

                return result;
            }

            /// <summary>
            /// Joins the application name, the executable's file name and the process id, skipping
            /// empty names, for example " (used by Viewer, viewer.exe, 812)"; the id is always
            /// present.
            /// </summary>
            static string GetProcessInfo(
                CalculateLockingProcesses.ProcessInfo process)
            {
                List<string> info = new List<string>();

                if (!string.IsNullOrEmpty(process.ApplicationName))
                    info.Add(process.ApplicationName);

                if (!string.IsNullOrEmpty(process.FilePath))
                    info.Add(Path.GetFileName(process.FilePath));

                info.Add(process.ProcessId.ToString());

                return string.Format(" (used by {0})", string.Join(", ", info.ToArray()));
            }
        }
    }
}
