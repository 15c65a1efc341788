using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// Writes the new content of each selected changed file under an output folder, at its
    /// repository path.
    /// </summary>
    internal class DiffDownloader
    {
        internal DiffDownloader(
            string outputDir,
            DiffSelectedUserChanges selectedChanges)
        {
            mOutputDir = outputDir;
            mSelectedChanges = selectedChanges;
        }

        /// <summary>
        /// Directories and deleted items have no content to write, so they are skipped.
        /// </summary>
        internal void DownloadDifferences(List<ClientDiff> diffs)
        {
            BaseCommandsImpl commands = new BaseCommandsImpl();

            foreach (ClientDiff diff in diffs)
            {
                if (!HasToDownload(diff.Diff))
                    continue;

                // The diff path already includes its mount path.
                string file = Path.Combine(mOutputDir,
                    WorkspacePath.GetWorkspaceRelativePathFromCmPath(
                        diff.Diff.Path, Path.DirectorySeparatorChar));

                Directory.CreateDirectory(Path.GetDirectoryName(file));

                commands.GetRevisionDataToFile(
                    diff.Mount.RepSpec, diff.Diff.RevInfo, file);
            }
        }

        bool HasToDownload(Difference diff)
        {
            if (diff.RevInfo == null || diff.IsDirectory)
                return false;

            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added: return mSelectedChanges.bAdded;
                case Difference.DiffNodeStatus.Changed: return mSelectedChanges.bChanged;
                case Difference.DiffNodeStatus.Moved: return mSelectedChanges.bMoved;
            }
            return false;
        }

        readonly string mOutputDir;
        readonly DiffSelectedUserChanges mSelectedChanges;
    }
}
