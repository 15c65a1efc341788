/*
 * Turns a repository object into the text of one view column by matching the column identifier
 * against localized column names. Columns every object can show (repository, comment, creator,
 * creation date) are checked first. Otherwise it dispatches on the object's runtime type to an
 * overload for branches, changesets, labels, attributes, reviews or removed items. An unknown
 * column or an unlisted type yields an empty string.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class RepObjectInfoView
    {
        public static string GetColumnText(
            RepositorySpec repSpec,
            RepObjectInfo objectInfo,
            string columnIdentifier)
        {
            // Identifiers are compared with localized display strings, so the caller must pass
            // exactly the same localized text.
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                // A null repSpec gives empty text for this column only.
                return repSpec == null ? string.Empty : repSpec.ToString();
            }
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
            {
                return CommentFormatter.GetFormattedComment(objectInfo.Comment);
            }
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                return Plastic.API.GetUserName(repSpec.Server, objectInfo.Owner);
            }
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
            {
                string format = ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;
                // Builds the format string at run time; the doubled braces escape to literal
                // braces. A configured format "yyyy-MM-dd" becomes "{0:yyyy-MM-dd}", which then
                // formats the local timestamp.
                return string.Format(string.Format("{{0:{0}}}", format), objectInfo.LocalTimeStamp);
            }

            // Each overload handles only its own columns, and unmatched columns fall through to an
            // empty string.
            if (objectInfo is BranchInfo)
                return GetColumnText((BranchInfo)objectInfo, columnIdentifier);

            if (objectInfo is ChangesetInfo)
                return GetColumnText((ChangesetInfo)objectInfo, columnIdentifier);

            if (objectInfo is MarkerExtendedInfo)
                return GetColumnText((MarkerExtendedInfo)objectInfo, columnIdentifier);

            if (objectInfo is AttributeInfo)
                return GetColumnText((AttributeInfo)objectInfo, columnIdentifier);

            if (objectInfo is ReviewInfo)
                return GetColumnText(repSpec, (ReviewInfo)objectInfo, columnIdentifier);

            if (objectInfo is RemovedRealizationInfo)
                return GetColumnText(repSpec, (RemovedRealizationInfo)objectInfo, columnIdentifier);

            return string.Empty;
        }

        static string GetColumnText(BranchInfo branchInfo, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                return branchInfo.BranchName;
            }

            return string.Empty;
        }

        static string GetColumnText(ChangesetInfo csetInfo, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                // Changeset ids are shown as absolute values, so -5 shows as "5". Math.Abs throws
                // OverflowException for int.MinValue.
                return System.Math.Abs(csetInfo.ChangesetId).ToString();
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.GuidColumn))
            {
                return csetInfo.GUID.ToString();
            }

            // Extended changesets reach this point only for columns the base changeset checks did
            // not match, such as the branch column.
            if (csetInfo is ChangesetExtendedInfo)
                return GetColumnText((ChangesetExtendedInfo)csetInfo, columnIdentifier);

            return string.Empty;
        }

        static string GetColumnText(ChangesetExtendedInfo csetInfo, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                return csetInfo.BranchName;
            }

            return string.Empty;
        }

        static string GetColumnText(MarkerExtendedInfo labelInfo, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                return labelInfo.Name;
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return labelInfo.Changeset.ToString();
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                return labelInfo.BranchName;
            }

            return string.Empty;
        }

        static string GetColumnText(AttributeInfo attributeInfo, string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                return attributeInfo.Name;
            }

            return string.Empty;
        }

        static string GetColumnText(
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewTitleColumn))
            {
                return CommentFormatter.GetFormattedComment(reviewInfo.Title);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusColumn))
            {
                // StatusId is compared with the ReviewStatus values as ints. Any other status
                // gives empty text.
                if (reviewInfo.StatusId == (int)ReviewStatus.UnderReview)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.UnderReview);

                if (reviewInfo.StatusId == (int)ReviewStatus.Reviewed)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Reviewed);

                if (reviewInfo.StatusId == (int)ReviewStatus.ReworkRequired)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ReworkRequired);

                return string.Empty;
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewReviewerColumn))
            {
                return Plastic.API.GetUserName(repSpec.Server, reviewInfo.Assignee);
            }

            return string.Empty;
        }

        static string GetColumnText(
            RepositorySpec repSpec,
            RemovedRealizationInfo removedInfo,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
                return removedInfo.CmPath;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.LastEditedByColumn))
                return Plastic.API.GetUserName(repSpec.Server, removedInfo.Owner);

            // Uses the default ToString in the current culture, not the configured date format
            // used for the creation date column.
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
                return removedInfo.LocalTimeStamp.ToString();

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
                return removedInfo.Comment;

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                return removedInfo.DirRev.ChangesetToString();

            // The branch name is looked up through BranchInfoCache using the revision's branch id
            // and the given repository.
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
                return BranchInfoCache.GetBranch(
                    repSpec, removedInfo.DirRev.BranchId).Name;

            return string.Empty;
        }
    }
}
