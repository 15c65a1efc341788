/*
 * Builds the one-line text shown for each pending merge link in workspace status output. GetText
 * chooses an interval layout when the link has a base changeset and a single-source layout
 * otherwise. It takes the merge-kind label from GetMergeTypeString and renders each changeset
 * through GetChangesetMergeSource, which queries the repository resolver and the server connection
 * on every call. A repository or changeset that cannot be resolved falls back to a plain
 * "id@repspec" text instead of failing.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public static class PendingMergeLinkPrinter
    {
        public static string GetText(RepositorySpec repSpec, PendingMergeLink pendingMergeLink)
        {
            // Interval links print both ends as "    <type> <From> <base> <To> <source>", with the
            // base first. Other links print only the source changeset. The four leading spaces
            // indent each link under its section title.
            if (IsInterval(pendingMergeLink))
            {
                return string.Format(
                    "    {0} {1} {2} {3} {4}",
                    GetMergeTypeString(pendingMergeLink.MergeType),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.From),
                    GetChangesetMergeSource(repSpec, pendingMergeLink.BaseChangesetId),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.To),
                    GetChangesetMergeSource(repSpec, pendingMergeLink.SourceChangesetId));
            }

            return string.Format(
                "    {0} {1} {2}",
                GetMergeTypeString(pendingMergeLink.MergeType),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.From),
                GetChangesetMergeSource(repSpec, pendingMergeLink.SourceChangesetId));
        }

        static string GetMergeTypeString(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Cherrypicking:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CherryPick);
                case MergeType.IntervalCherrypick:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.IntervalMerge);
                case MergeType.IntervalCherrypickSubtractive:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SubtractiveIntervalMerge);
                case MergeType.CherrypickSubtractive:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SubtractiveMerge);
                case MergeType.Merge:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Merge);
            }

            // Any merge type without a case yields the localized unsupported label rather than
            // throwing.
            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UnsupportedMergeType);
        }

        static string GetChangesetMergeSource(RepositorySpec repSpec, long csId)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().
                GetRepInfo(repSpec);

            // Fallback when the spec cannot be resolved: changeset 42 prints as "42@" followed by
            // the spec's string form, and no server call is made.
            if (repInfo == null)
                return string.Format("{0}@{1}", csId, repSpec);

            ChangesetInfo changesetInfo = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetChangesetInfo(repInfo.Id, csId);

            if (changesetInfo == null)
                return string.Format("{0}@{1}", csId, repSpec);

            BranchInfo branchInfo = CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfo(repInfo.Id, changesetInfo.BranchId);

            // The id comes from the changeset returned by the server, not from csId. The branch
            // slot stays empty when the branch lookup returns null.
            string csComplexId = "cs:" + changesetInfo.ChangesetId;

            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergeSourceFormat),
                csComplexId,
                branchInfo != null ? branchInfo.Name : string.Empty,
                repSpec);
        }

        static bool IsInterval(Codice.CM.Common.Merge.PendingMergeLink pendingMergeLink)
        {
            // -1 marks a link with no base changeset, so only its source is printed.
            return pendingMergeLink.BaseChangesetId != -1;
        }
    }
}
