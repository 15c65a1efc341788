/*
 * Handles a check-in conflict exception in two passes. First each general conflict's description
 * is reported to the notifier under the CONFLICT key. Then each file conflict has its server path
 * turned into a local workspace path and is merged using the merge contributors. All file merges
 * share one file type checker built from the global configuration.
 */
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.GameUI;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal static class SolveCheckinConflicts
    {
        internal static void Solve(
            ICmdNotifier cmd, WorkspaceInfo wkInfo, CheckinConflictsException ex)
        {
            foreach (CheckinConflict conflict in ex.Conflicts)
            {
                cmd.NotifyRawMessage(
                    conflict.Description, "CONFLICT", conflict.Description);
            }

            // One checker is built once and reused for every file conflict below.
            FileTypeChecker fileChecker = new FileTypeChecker(
                GlobalConfig.Instance, wkInfo, true);

            foreach (GluonFileConflict conflict in ex.FileConflicts)
            {
                string wkCmPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, conflict.CmPath, Path.DirectorySeparatorChar);

                MergeGluonFileConflict.Merge(
                    wkInfo,
                    MergeContributorType.MergeContributors,
                    conflict,
                    wkCmPath,
                    fileChecker,
                    null);
            }
        }
    }
}
