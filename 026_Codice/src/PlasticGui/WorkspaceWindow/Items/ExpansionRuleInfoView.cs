/*
 * Supplies the cell text for the expansion rule list. The source and destination columns show
 * branch specs built from the rule's branches and the given repository specs. The user-defined
 * column shows a localized yes or no.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class ExpansionRuleInfoView
    {
        public static string GetColumnText (
            ExpansionRuleData rule,
            RepositorySpec sourceRepSpec,
            RepositorySpec targetRepSpec,
            string columnIdentifier)
        {
            // A missing rule gives empty cells in every column, and so does an unknown column.
            if (rule == null)
                return string.Empty;

            if (columnIdentifier ==
                PlasticLocalization.GetString(PlasticLocalization.Name.SourceBranch))
            {
                return GetBranchSpec(rule.SourceBranch, sourceRepSpec);
            }

            if (columnIdentifier ==
                PlasticLocalization.GetString(PlasticLocalization.Name.DestinationBranch))
            {
                return GetBranchSpec(rule.DestinationBranch, targetRepSpec);
            }
            if (columnIdentifier ==
                  PlasticLocalization.GetString(PlasticLocalization.Name.IsDefinedByUser))
            {
                if (rule.IsUserDefined)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Yes);

                return PlasticLocalization.GetString(PlasticLocalization.Name.No);
            }

            return string.Empty;
        }

        static string GetBranchSpec(BranchInfo brInfo, RepositorySpec repSpec)
        {
            // The spec format is branch@repository@server; a branch main in repository r on server
            // s gives "main@r@s".
            return string.Format("{0}@{1}@{2}",
                brInfo.Name,
                repSpec.Name,
                repSpec.Server);
        }
    }
}
