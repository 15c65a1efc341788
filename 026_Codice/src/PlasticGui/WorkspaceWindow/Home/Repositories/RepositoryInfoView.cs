/*
 * Produces the display text of a repository for the name and server columns, matching each column
 * by its localized header text.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class RepositoryInfoView
    {
        public static string GetColumnText(string columnIdentifier, RepositoryInfo repInfo)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
                return GetRepositoryName(repInfo);
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ServerColumn))
                return repInfo.Server;
            // Any other column identifier yields an empty string.
            return string.Empty;
        }

        //We don't need to use GetDisplayValue (username@server) since the server info is in a separate colum
        public static string GetRepositoryName(RepositoryInfo repInfo)
        {
            if (!RepositoryInfo.IsDeleted(repInfo))
                return repInfo.Name;

            // A deleted repository shows its clean name followed by the localized deleted label in
            // parentheses, e.g. docs becomes docs (Deleted) when the label reads Deleted.
            return string.Format("{0} ({1})",
                RepositoryInfo.GetDeletedRepoCleanName(repInfo),
                PlasticLocalization.GetString(PlasticLocalization.Name.Deleted));
        }
    }
}
