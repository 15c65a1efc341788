/*
 * Produces the display text for one column of a report line. Only the path column yields text; it
 * is shown relative to the workspace root when a workspace is given and the line is neither an
 * unresolved xlink nor a bad path, and as stored otherwise.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Update
{
    public static class ReportLineInfoView
    {
        public static string GetColumnText(
            WorkspaceInfo wkInfo, ReportLine line, string columnIdentifier)
        {
            if (line == null)
                return string.Empty;

            if (columnIdentifier == PlasticLocalization.GetString(
                PlasticLocalization.Name.PathColumn))
            {
                return GetPathText(wkInfo, line);
            }

            // Every other column, and a null line, gives an empty string.
            return string.Empty;
        }

        static string GetPathText(WorkspaceInfo wkInfo, ReportLine reportLine)
        {
            if (wkInfo == null || reportLine.IsUnresolvedXlink || reportLine.IsBadPath)
                return reportLine.ItemPath;

            return WorkspacePath.GetWorkspaceRelativePath(wkInfo.ClientPath,
                reportLine.ItemPath);
        }
    }
}
