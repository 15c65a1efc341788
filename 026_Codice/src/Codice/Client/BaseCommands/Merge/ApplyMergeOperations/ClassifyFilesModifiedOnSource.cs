/*
 * Sorts the files changed only on the merge source into three groups. Xlinks are set aside, most
 * files are marked to be copied straight from source, and files already changed in the workspace
 * are promoted to full file conflicts. Classify walks the list, discards items not loaded in the
 * workspace, and reports progress. ClassifyFile decides the group for each file. The time spent
 * detecting local changes is added to the shared timers.
 */
using System.IO;
using System.Collections.Generic;
using Codice.Client.Commands;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class ClassifyFilesModifiedOnSource
    {
        /// <summary>
        /// A file that was changed locally and so must be merged rather than overwritten, together
        /// with its workspace path.
        /// </summary>
        internal class FileConflictToPromote
        {
            internal string WorkspacePath;
            internal FileConflict Conflict;

            internal FileConflictToPromote(string path, FileConflict c)
            {
                WorkspacePath = path;
                Conflict = c;
            }
        }

        /// <summary>
        /// The four output lists are always created anew, so a cancelled run still returns valid,
        /// partly filled lists. Discarded items appear in none of them.
        /// </summary>
        internal static void Classify(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeConflictArray filesModifiedOnSource,
            MergeResolutionOptions resolutionOptions,
            OperationsApplierPath operationsApplierPath,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.Timers timers,
            Codice.Client.Commands.IWorkspaceTreeHandler treeHandler,
            out List<FileConflictToPromote> fileConflictsToPromote,
            out List<Difference> copied,
            out List<FileConflict> processedFileConflicts,
            out List<FileConflict> copiedXlinks)
        {
            fileConflictsToPromote = new List<FileConflictToPromote>();
            copied = new List<Difference>();
            processedFileConflicts = new List<FileConflict>();
            copiedXlinks = new List<FileConflict>();

            int current = 0;
            ProgressEventArgs e = new ProgressEventArgs();

            foreach (FileConflict fileConflict in filesModifiedOnSource)
            {
                string wkPath = operationsApplierPath.GetDiffWkPath(fileConflict.Src);

                if (wkPath == null || wkPath == string.Empty)
                {
                    Notify.DiscardedNotLoadedItem(fileConflict.SrcDiff, mount.RepSpec, notifyMergeMsg);

                    mLog.InfoFormat("Discarded copied item '{0}' ({1}) because it is not loaded",
                        fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);

                    continue;
                }

                e.ProgressText = string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.OnlyModifiedOnSource), current, filesModifiedOnSource.Count, wkPath);
                progressNotifier.SetProgress(e);

                // On cancel the loop stops, and the file just announced is left unclassified.
                if (progressNotifier.Canceled)
                {
                    break;
                }

                ClassifyFile(
                    wkInfo,
                    wkPath,
                    fileConflict,
                    resolutionOptions,
                    fileConflictsToPromote,
                    copied,
                    processedFileConflicts,
                    copiedXlinks,
                    treeHandler,
                    timers);

                current++;

                e.ProgressText = string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.OnlyModifiedOnSource), current, filesModifiedOnSource.Count, wkPath);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: an xlink is caught first whatever the options say, then any
        /// of the skip cases send the file to copied and processed. Only a locally modified file,
        /// with no keep-source default, is promoted.
        /// </summary>
        static void ClassifyFile(
            WorkspaceInfo wkInfo,
            string wkPath,
            FileConflict fileConflict,
            MergeResolutionOptions resolutionOptions,
            List<FileConflictToPromote> fileConflictsToPromote,
            List<Difference> copied,
            List<FileConflict> processedFileConflicts,
            IList<FileConflict> copiedXlinks,
            Codice.Client.Commands.IWorkspaceTreeHandler treeHandler,
            ApplyMerge.Timers timers)
        {
            if (fileConflict.Src is DiffXlinkChanged)
            {
                copiedXlinks.Add(fileConflict);
                return;
            }

            if (resolutionOptions.SkipPromotedCheck)
            {
                processedFileConflicts.Add(fileConflict);
                copied.Add(fileConflict.Src);
                return;
            }

            // Dynamic workspaces skip the local-change check and always copy.
            if (wkInfo.IsDynamic)
            {
                processedFileConflicts.Add(fileConflict);
                copied.Add(fileConflict.Src);
                return;
            }

            if (!IsCopiedLocallyModified(wkInfo, wkPath, treeHandler, timers))
            {
                processedFileConflicts.Add(fileConflict);
                copied.Add(fileConflict.Src);
                return;
            }

            // Uses the default contributor type, not a per-file choice, so a keep-source default
            // overwrites local edits.
            if (resolutionOptions.DefaultMergeContributorType == MergeContributorType.KeepSource)
            {
                mLog.InfoFormat(
                    "The copied item '{0}' ({1}) is locally modified but as the 'keep source' resolution " +
                    "is selected the workspace changes are discarded.",
                    fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);
                processedFileConflicts.Add(fileConflict);
                copied.Add(fileConflict.Src);
                return;
            }

            mLog.InfoFormat("Promoted copied item '{0}' ({1}) because it is changed on current workspace",
                fileConflict.SrcDiff.Path, fileConflict.SrcDiff.ItemId);

            fileConflictsToPromote.Add(new FileConflictToPromote(wkPath, fileConflict));
        }

        /// <summary>
        /// Time is recorded in finally, so it counts even when the detection throws; TickCount is
        /// in milliseconds.
        /// </summary>
        static bool IsCopiedLocallyModified(WorkspaceInfo wkInfo, string wkPath,
            Codice.Client.Commands.IWorkspaceTreeHandler treeHandler, ApplyMerge.Timers timers)
        {
            int startTick = System.Environment.TickCount;

            try
            {
                return FileConflictChangeDetector.IsFileConflictOnChanged(
                    wkInfo,
                    wkPath,
                    treeHandler);
            }
            finally
            {
                timers.UpdateTimer(startTick, ref timers.CheckIfPromoted);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
