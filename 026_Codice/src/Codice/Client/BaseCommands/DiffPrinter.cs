using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Prints the differences of a tree diff, one line per change kind the user selected.
    /// </summary>
    internal static class DiffPrinter
    {
        /// <summary>
        /// Without --format each line is the change char (hidden when only one kind was selected)
        /// and the quoted path; a moved item shows source and destination. With --format the
        /// fields {status}, {path}, {srccmpath}, {date} and {newline} are replaced.
        /// </summary>
        internal static void PrintDiffs(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            List<ClientDiff> diffs,
            TreeDiffer.Flags flags,
            ICmdNotifier notifier)
        {
            foreach (ClientDiff diff in diffs)
            {
                Difference.DiffNodeStatus status = diff.Diff.Status;
                if (!IsSelected(status, flags))
                    continue;

                string path = GetPath(wkInfo, diff.Diff.Path, flags);
                DiffMoved moved = diff.Diff as DiffMoved;
                string srcPath = (moved == null)
                    ? path : GetPath(wkInfo, moved.SrcPath, flags);

                if (flags.IsFormatSpecified)
                {
                    notifier.NotifyMessage(flags.Format
                        .Replace("{status}", GetStatusChar(status))
                        .Replace("{path}", path)
                        .Replace("{srccmpath}", srcPath)
                        .Replace("{date}", GetDate(diff.Diff.RevInfo, flags.DateFormat))
                        .Replace("{newline}", System.Environment.NewLine));
                    continue;
                }

                string line = (moved == null)
                    ? string.Format("\"{0}\"", path)
                    : string.Format("\"{0}\" \"{1}\"", srcPath, path);

                notifier.NotifyMessage(flags.HideDifferenceChar
                    ? line : GetStatusChar(status) + " " + line);
            }
        }

        static bool IsSelected(Difference.DiffNodeStatus status, TreeDiffer.Flags flags)
        {
            switch (status)
            {
                case Difference.DiffNodeStatus.Added: return flags.SelectedChanges.bAdded;
                case Difference.DiffNodeStatus.Changed: return flags.SelectedChanges.bChanged;
                case Difference.DiffNodeStatus.Deleted: return flags.SelectedChanges.bDeleted;
                case Difference.DiffNodeStatus.Moved: return flags.SelectedChanges.bMoved;
            }
            return false;
        }

        static string GetStatusChar(Difference.DiffNodeStatus status)
        {
            switch (status)
            {
                case Difference.DiffNodeStatus.Added: return "A";
                case Difference.DiffNodeStatus.Changed: return "C";
                case Difference.DiffNodeStatus.Deleted: return "D";
                case Difference.DiffNodeStatus.Moved: return "M";
            }
            return "?";
        }

        static string GetDate(RevisionInfo revInfo, string dateFormat)
        {
            if (revInfo == null)
                return string.Empty;

            return string.IsNullOrEmpty(dateFormat)
                ? revInfo.LocalTimeStamp.ToString()
                : revInfo.LocalTimeStamp.ToString(dateFormat);
        }

        /// <summary>
        /// The diff paths already include their mount path. Repository paths are printed with
        /// --repositorypaths or outside a workspace; otherwise the path is relative to the
        /// workspace, or absolute with --fullpaths.
        /// </summary>
        static string GetPath(
            WorkspaceInfo wkInfo,
            string cmPath,
            TreeDiffer.Flags flags)
        {
            if (flags.HasToPrintRepositoryPaths || wkInfo == null)
                return cmPath;

            if (flags.HasToPrintAbsolutePaths)
                return WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);

            return WorkspacePath.GetWorkspaceRelativePathFromCmPath(
                cmPath, Path.DirectorySeparatorChar);
        }
    }
}
