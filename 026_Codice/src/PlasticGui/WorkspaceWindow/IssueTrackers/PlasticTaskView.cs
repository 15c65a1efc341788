/*
 * Maps a localized column header to the text of the matching task field. A null owner or an
 * unknown header gives an empty string, and the comparer sorts on this same text.
 */
using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public class PlasticTaskView
    {
        public static string GetColumnText(PlasticTask task, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.TaskIdColumn))
                return task.Id;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.TaskTitleColumn))
                return task.Title;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.AssigneeColumn))
                return task.Owner ?? string.Empty;

            return string.Empty;
        }
    }
}
