/*
 * Returns the cell text for a repository row, matching the column by its localized header text. A
 * deleted repository shows its clean name followed by a localized deleted marker in parentheses.
 * Any column other than name or server yields an empty string.
 */
using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class RepositoryInfoView
    {
        public static string GetColumnText(
            string columnIdentifier,
            RepositoryInfo repInfo)
        {
            if (columnIdentifier == PlasticLocalization.GetString(
                    PlasticLocalization.Name.NameColumn))
            {
                if (!RepositoryInfo.IsDeleted(repInfo))
                    return repInfo.Name;

                return string.Format("{0} ({1})",
                    RepositoryInfo.GetDeletedRepoCleanName(repInfo),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Deleted));
            }

            if (columnIdentifier == PlasticLocalization.GetString(
                PlasticLocalization.Name.ServerColumn))
                return repInfo.Server;

            return string.Empty;
        }
    }
}
