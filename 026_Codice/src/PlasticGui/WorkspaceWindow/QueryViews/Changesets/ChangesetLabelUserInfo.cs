/*
 * Builds the label dialog's explanation text by formatting "cs:", "br:" and "rep:" specs into a
 * localized template; changeset 42 gives "cs:42".
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetLabelUserInfo
    {
        public static string GetExplanation(
            RepositorySpec repSpec,
            string branchName,
            ChangesetInfo changesetInfo)
        {
            return string.Format(PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelChangesetExplanation),
                "cs:" + changesetInfo.ChangesetId,
                "br:" + branchName,
                "rep:" + repSpec);
        }
    }
}
