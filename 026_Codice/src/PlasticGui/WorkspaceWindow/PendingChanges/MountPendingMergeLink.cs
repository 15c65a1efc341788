/*
 * Builds the display line for a pending merge link. It shows the localized merge type, "from", and
 * the source changeset described with its branch and repository spec. Interval merges also show
 * the base changeset before "to". Each changeset description fetches the changeset from
 * Plastic.API and takes branch names from BranchInfoCache.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class MountPendingMergeLink
    {
        public MountPendingMergeLink(RepositorySpec repSpec, PendingMergeLink pendingMergeLink)
        {
            mRepSpec = repSpec;
            mPendingMergeLink = pendingMergeLink;
        }

        public string GetPendingMergeLinkText()
        {
            // Interval form: "<type> <From> <base> <To> <source>", where each changeset part comes
            // from GetChangesetMergeSource.
            if (IsInterval())
            {
                return string.Format("{0} {1} {2} {3} {4}", GetMergeTypeString(mPendingMergeLink.MergeType),
                    PlasticLocalization.GetString(PlasticLocalization.Name.From),
                    GetChangesetMergeSource(mPendingMergeLink.BaseChangesetId),
                    PlasticLocalization.GetString(PlasticLocalization.Name.To),
                    GetChangesetMergeSource(mPendingMergeLink.SourceChangesetId));
            }

            // Non-interval form: "<type> <From> <source>".
            return string.Format("{0} {1} {2}", GetMergeTypeString(mPendingMergeLink.MergeType),
                PlasticLocalization.GetString(PlasticLocalization.Name.From),
                GetChangesetMergeSource(mPendingMergeLink.SourceChangesetId));
        }

        string GetMergeTypeString(MergeType mergeType)
        {
            // Merge types not listed here get the localized unsupported text rather than an
            // exception.
            switch (mergeType)
            {
                case MergeType.Cherrypicking:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CherryPick);
                case MergeType.IntervalCherrypick:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.IntervalMerge);
                case MergeType.IntervalCherrypickSubtractive:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubtractiveIntervalMerge);
                case MergeType.CherrypickSubtractive:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubtractiveMerge);
                case MergeType.Merge:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Merge);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.UnsupportedMergeType);
            }
        }

        string GetChangesetMergeSource(long csId)
        {
            // A changeset that cannot be found becomes the missing-changeset text, so the rest of
            // the line still renders.
            ChangesetInfo currentCSet = Plastic.API.GetChangesetInfoFromId(mRepSpec, csId);
            if (currentCSet == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeLinkMissingChangeset);

            string branchName;
            // An unknown branch name becomes an empty string in the formatted text.
            if (!BranchInfoCache.TryGetBranchName(mRepSpec, currentCSet.BranchId, out branchName))
                branchName = string.Empty;

            // Passes "cs:" plus the fetched changeset's id, the branch name, and the repository
            // spec. For example, id 15 gives "cs:15".
            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeSourceFormat,
                "cs:" + currentCSet.ChangesetId, branchName, mRepSpec);
        }

        bool IsInterval()
        {
            // A base changeset id of -1 marks a non-interval link.
            return mPendingMergeLink.BaseChangesetId != -1;
        }

        RepositorySpec mRepSpec;
        PendingMergeLink mPendingMergeLink;
    }
}
