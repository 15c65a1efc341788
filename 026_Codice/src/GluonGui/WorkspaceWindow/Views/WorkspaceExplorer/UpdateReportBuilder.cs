/*
 * Builds the plain-text reports shown after a workspace update and after applying a configuration.
 * The update report gathers changed, added, deleted and moved items from every mount into four
 * sections, each item on its own tab-indented line, with repository paths converted to workspace
 * paths. The configuration report lists loaded and unloaded items as they are given. Both return
 * an empty string for null input and stamp the header with the current local time.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.Client.GameUI.Update;
using Codice.Client.Common.Threading;
using Codice.CM.Common.Merge;
using System.Linq;
using Codice.Client.Common;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class UpdateReportBuilder
    {
        /// <summary>
        /// Each section accumulates the items of every mount in list order, so items of different
        /// mounts are interleaved only by section, not by mount.
        /// </summary>
        public static string BuildUpdateWorkspaceReport(
            List<OutOfDateItemsByMount> updateReport,
            string wkPath)
        {
            if (updateReport == null)
                return string.Empty;

            StringBuilder changedReport = new StringBuilder();
            StringBuilder addsReport = new StringBuilder();
            StringBuilder deletesReport = new StringBuilder();
            StringBuilder movesReport = new StringBuilder();

            foreach (OutOfDateItemsByMount outOfDateItems in updateReport)
            {
                foreach (Difference difference in outOfDateItems.Changed)
                {
                    // The newline goes before each item, so a section's items start on the line
                    // after its label, and an empty section leaves just the label and colon.
                    changedReport.AppendLine();
                    changedReport.Append("\t");
                    changedReport.Append(GetWorkspacePath(difference.Path, wkPath));
                }

                foreach (Difference difference in outOfDateItems.Added)
                {
                    addsReport.AppendLine();
                    addsReport.Append("\t");
                    addsReport.Append(GetWorkspacePath(difference.Path, wkPath));
                }

                foreach (Difference difference in outOfDateItems.Deleted)
                {
                    deletesReport.AppendLine();
                    deletesReport.Append("\t");
                    deletesReport.Append(GetWorkspacePath(difference.Path, wkPath));
                }

                // Moved entries are formatted through the localised from-to text, with the source
                // path as the first argument and the destination path as the second.
                foreach (DiffMoved difference in outOfDateItems.Moved)
                {
                    movesReport.AppendLine();
                    movesReport.Append("\t");
                    movesReport.Append(string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.FromTo),
                        GetWorkspacePath(difference.SrcPath, wkPath),
                        GetWorkspacePath(difference.DstPath, wkPath)));
                }
            }

            // Argument 0 is the newline, 1 the header, 2 the time, then label and items in pairs.
            // For one changed file a.txt, the output is "==Header at time==", a blank line,
            // "Changed:" followed by a newline and "\ta.txt" as a workspace path, a blank line,
            // "Added:", and so on, ending with three newlines.
            return string.Format("=={1} at {2}=={0}{0}{3}:{4}{0}{0}{5}:{6}{0}{0}{7}:{8}{0}{0}{9}:{10}{0}{0}{0}",
                    Environment.NewLine,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportUpdatedHeader),
                    DateTime.Now,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportChanged),
                    changedReport,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportAdded),
                    addsReport,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportDeleted),
                    deletesReport,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportMoved),
                    movesReport);
        }
        internal static string BuildApplyConfigurationReport(
            ConfigurationUpdatedItems updateReport)
        {
            if (updateReport == null)
                return string.Empty;

            StringBuilder loadReport = new StringBuilder();
            StringBuilder unloadReport = new StringBuilder();

            string report;

            // Configuration items are appended verbatim, without workspace path conversion.
            foreach (string item in updateReport.LoadedItems)
            {
                report = item;
                loadReport.AppendLine();
                loadReport.Append("\t");
                loadReport.Append(report);
            }

            foreach (string item in updateReport.UnloadedItems)
            {
                report = item;
                unloadReport.AppendLine();
                unloadReport.Append("\t");
                unloadReport.Append(report);
            }

            return string.Format("=={1} at {2}=={0}{0}{3}:{4}{0}{0}{5}:{6}{0}{0}{0}",
                    Environment.NewLine,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationAppliedHeader),
                    DateTime.Now,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportLoaded),
                    loadReport,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReportUnloaded),
                    unloadReport);
        }

        /// <summary>
        /// Maps a repository path into the workspace at wkPath, using the platform's directory
        /// separator.
        /// </summary>
        static string GetWorkspacePath(string relativePath, string wkPath)
        {
            return Codice.Client.Common.WorkspacePath.GetWorkspacePathFromCmPath(
                wkPath, relativePath, System.IO.Path.DirectorySeparatorChar);
        }
    }
}
