/*
 * Produces the merge view's title from the merge type and the one or two objects the merge
 * concerns. Get selects a helper for each merge type. Each helper casts its ObjectInfo arguments
 * to the concrete kind that type implies (branch, changeset or label) and passes their names or
 * ids to a localized format string. Merge types not listed give an empty title.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeViewTitle
    {
        /// <summary>
        /// baseObjInfo is read only by the interval types, as a second changeset, and by the
        /// merge-to types, as a branch. Passing an object of another kind makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static string Get(ObjectInfo objInfo, ObjectInfo baseObjInfo, EnumMergeType mergeType)
        {
            switch (mergeType)
            {
                case EnumMergeType.BranchLabelMerge:
                    return GetBranchLabelMergeTitle(objInfo);
                case EnumMergeType.ChangesetIntervalCherryPick:
                    return GetChangesetIntervalCherryPickTitle(objInfo, baseObjInfo);
                case EnumMergeType.BranchCherryPick:
                    return GetBranchCherryPickTitle(objInfo);
                case EnumMergeType.ChangesetCherryPick:
                    return GetChangesetCherryPickTitle(objInfo);
                case EnumMergeType.LabelMerge:
                    return GetLabelMergeTitle(objInfo);
                case EnumMergeType.CherrypickSubtractiveMerge:
                    return GetChangesetSubtractiveMergeTitle(objInfo);
                case EnumMergeType.IntervalCherrypickSubtractiveMerge:
                    return GetIntervalCherrypickSubtractiveMergeTitle(objInfo, baseObjInfo);
                case EnumMergeType.ChangesetMerge:
                    return GetChangesetMergeTitle(objInfo);
                case EnumMergeType.BranchMergeTo:
                    return GetBranchMergeToTitle(objInfo, baseObjInfo);
                case EnumMergeType.LabelMergeTo:
                    return GetLabelMergeToTitle(objInfo, baseObjInfo);
                case EnumMergeType.ChangesetMergeTo:
                    return GetChangesetMergeToTitle(objInfo, baseObjInfo);
                case EnumMergeType.IncomingMerge:
                    return GetIncomingMergeTitle(objInfo);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// This merge type still expects a BranchInfo and shows its branch name.
        /// </summary>
        static string GetBranchLabelMergeTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeBranch, ((BranchInfo)objInfo).BranchName);
        }

        /// <summary>
        /// Both ends of the interval must be changesets; objInfo's id is the first argument and
        /// baseObjInfo's id the second.
        /// </summary>
        static string GetChangesetIntervalCherryPickTitle(ObjectInfo objInfo, ObjectInfo baseObjInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetIntervalCherryPick,
                ((ChangesetInfo)objInfo).ChangesetId, ((ChangesetInfo)baseObjInfo).ChangesetId);
        }

        static string GetBranchCherryPickTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchCherryPick, ((BranchInfo)objInfo).BranchName);
        }

        /// <summary>
        /// A negative changeset id selects the undo cherry-pick text with the id negated, so -42 is
        /// shown as 42. Zero and positive ids use the normal cherry-pick text.
        /// </summary>
        static string GetChangesetCherryPickTitle(ObjectInfo objInfo)
        {
            long changesetID = ((ChangesetInfo)objInfo).ChangesetId;
            if (changesetID < 0)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangesetUndoCherryPick, -changesetID);
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetCherryPick,
                changesetID);
        }

        /// <summary>
        /// Labels arrive as MarkerInfo and are shown by their Name.
        /// </summary>
        static string GetLabelMergeTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelMerge, ((MarkerInfo)objInfo).Name);
        }

        static string GetChangesetSubtractiveMergeTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.CherrypickSubtractiveMerge,
                ((ChangesetInfo)objInfo).ChangesetId);
        }

        /// <summary>
        /// Same argument order as the interval cherry-pick title: objInfo's id first, then
        /// baseObjInfo's.
        /// </summary>
        static string GetIntervalCherrypickSubtractiveMergeTitle(ObjectInfo objInfo, ObjectInfo baseObjInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.IntervalCherrypickSubtractiveMerge,
                ((ChangesetInfo)objInfo).ChangesetId, ((ChangesetInfo)baseObjInfo).ChangesetId);
        }

        static string GetChangesetMergeTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetMerge,
                ((ChangesetInfo)objInfo).ChangesetId);
        }

        static string GetIncomingMergeTitle(ObjectInfo objInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.IncomingChangesTitle, ((BranchInfo)objInfo).BranchName);
        }

        /// <summary>
        /// All three merge-to titles cast baseObjInfo to BranchInfo and pass its name second; only
        /// the kind of objInfo differs.
        /// </summary>
        static string GetBranchMergeToTitle(ObjectInfo objInfo, ObjectInfo baseObjInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchMergeTo,
                ((BranchInfo)objInfo).BranchName, ((BranchInfo)baseObjInfo).BranchName);
        }

        static string GetLabelMergeToTitle(ObjectInfo objInfo, ObjectInfo baseObjInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelMergeTo,
                ((MarkerInfo)objInfo).Name, ((BranchInfo)baseObjInfo).BranchName);
        }

        static string GetChangesetMergeToTitle(ObjectInfo objInfo, ObjectInfo baseObjInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetMergeTo,
                ((ChangesetInfo)objInfo).ChangesetId, ((BranchInfo)baseObjInfo).BranchName);
        }
    }
}
