/*
 * Returns the text of one workspace column by matching the identifier against the localized Name,
 * Path, Location and Repository headers, fetched on every call, and gives an empty string for any
 * other identifier.
 */
namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspaceInfoView
    {
        public static string GetColumnText(string columnIdentifier, WorkspaceGuiEntry wkEntry)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
                return wkEntry.Info.Name;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
                return wkEntry.Info.ClientPath;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.LocationColumn))
                return wkEntry.Location;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                return wkEntry.RepSpec;

            return string.Empty;
        }
    }
}
