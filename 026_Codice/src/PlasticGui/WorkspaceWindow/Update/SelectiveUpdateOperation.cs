/*
 * Runs an update limited to the report lines the user checked, then merges the new results into
 * the same report list. SelectiveUpdate splits the checked lines into file paths and directory
 * paths and removes those lines from reportLines. It then runs DoSelectiveUpdate through a modal
 * waiter. On completion it hides progress and either shows the error or reloads the dialog.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using GluonGui;

namespace PlasticGui.WorkspaceWindow.Update
{
    public class SelectiveUpdateOperation
    {
        public static void SelectiveUpdate(
            WorkspaceInfo wkInfo,
            IList reportLines,
            List<ReportLine> checkedLines,
            UpdateFlags flags,
            IUpdateReportDialog updateReportDialog,
            IProgressControls progressControls)
        {
            // An empty selection shows an error and returns before reportLines is touched or any
            // progress is shown.
            if (checkedLines.Count == 0)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdateReportNoLinesSelected));
                return;
            }

            ArrayList dirs = new ArrayList();
            ArrayList files = new ArrayList();
            foreach (ReportLine selectedReportLine in checkedLines)
            {
                if (selectedReportLine.IsFile)
                    files.Add(selectedReportLine.ItemPath);
                else
                    dirs.Add(selectedReportLine.ItemPath);

                // Checked lines leave the list before the update runs. A path the update reports
                // again is added back with its new line, and a path it does not report disappears
                // from the report.
                reportLines.Remove(selectedReportLine);
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdatingSelectedItems));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                delegate
                {
                    DoSelectiveUpdate(wkInfo, reportLines, flags, dirs, files);
                },
                delegate
                {
                    progressControls.HideProgress();

                    // On failure the dialog is not reloaded, yet the checked lines have already
                    // been removed from reportLines.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    updateReportDialog.Reload();
                });
        }

        static void DoSelectiveUpdate(
            WorkspaceInfo wkInfo,
            IList reportLines,
            UpdateFlags flags,
            IList dirs,
            IList files)
        {
            // The API result is merged line by line. A new line replaces the first existing line
            // with the same path, or is appended if none matches; for example, a result for a.txt
            // replaces the old a.txt line.
            IList updateReportLines = Plastic.API.SelectiveUpdate(
                wkInfo, flags, dirs, files);

            ReportLine currentReportLine;

            foreach (ReportLine updateReportLine in updateReportLines)
            {
                if (IsPathReported(reportLines, updateReportLine.ItemPath, out currentReportLine) &&
                    currentReportLine != null)
                {
                    reportLines.Remove(currentReportLine);
                }

                reportLines.Add(updateReportLine);
            }
        }

        /// <summary>
        /// Paths are compared with string inequality, so the match is exact and case-sensitive, and
        /// only the first matching line is returned.
        /// </summary>
        static bool IsPathReported(IList reportLines, string path, out ReportLine match)
        {
            foreach (ReportLine reportLine in reportLines)
            {
                if (reportLine.ItemPath != path)
                    continue;

                match = reportLine;
                return true;
            }

            match = null;
            return false;
        }
    }
}
