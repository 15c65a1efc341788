/*
 * Produces the display text of one Difference for a named column of the diff list. The column is
 * chosen by comparing its identifier with the same localized column names the comparer matches. A
 * moved item's path is shown as a localized from/to pair, the creator and date come from the
 * revision info, and the repository column prints the RepositorySpec.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ClientDiffView
    {
        public static string GetColumnText(
            RepositorySpec repSpec,
            Difference diff,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return GetPathString(diff);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                // A difference without revision info gets an empty cell, and no user lookup is
                // made.
                if (diff.RevInfo == null)
                    return string.Empty;

                return Plastic.API.GetUserName(repSpec.Server, diff.RevInfo.Owner);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                if (diff.RevInfo == null)
                    return string.Empty;

                string dateTimeFormat = ClientConfig.Get().GetClientConfigData().
                    FindOutputDateFormat;

                // The configured date format is wrapped into a composite format string before use,
                // so a format of yyyy-MM-dd becomes {0:yyyy-MM-dd} and is then applied to the
                // local revision date.
                return string.Format(string.Format("{{0:{0}}}", dateTimeFormat),
                    GetLocalRevisionDateTime(diff));
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                return repSpec.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns DateTime.MinValue when there is no revision info, so such rows sort as the
        /// earliest possible date.
        /// </summary>
        public static System.DateTime GetLocalRevisionDateTime(Difference diff)
        {
            if (diff.RevInfo == null)
                return System.DateTime.MinValue;

            return diff.RevInfo.LocalTimeStamp;
        }

        static string GetPathString(Difference diff)
        {
            if (!(diff is DiffMoved))
                return diff.Path;

            DiffMoved diffMoved = (DiffMoved)diff;

            return PlasticLocalization.GetString(PlasticLocalization.Name.FromTo,
                diffMoved.SrcPath, diffMoved.DstPath);
        }
    }
}
