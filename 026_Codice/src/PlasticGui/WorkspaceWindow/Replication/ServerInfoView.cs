/*
 * Returns the server name for the server column, identified by its localized header, and an empty
 * string for any other column.
 */
#region

using Codice.CM.Common;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class ServerInfoView
    {
        public static string GetColumnText(string columnIdentifier, string server)
        {
            if (columnIdentifier != PlasticLocalization.GetString(
                    PlasticLocalization.Name.ServerColumn))
                return string.Empty;

            return server;
        }
    }
}
