/*
 * Maps a MergeType to the EnumMergeType that the merge dialogs and builders use.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeTypeConverter
    {
        public static EnumMergeType TranslateMergeType(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Merge:
                    return EnumMergeType.ChangesetMerge;
                case MergeType.Cherrypicking:
                    return EnumMergeType.ChangesetCherryPick;
                case MergeType.IntervalCherrypick:
                    return EnumMergeType.ChangesetIntervalCherryPick;
                case MergeType.CherrypickSubtractive:
                    return EnumMergeType.CherrypickSubtractiveMerge;
                case MergeType.IntervalCherrypickSubtractive:
                    return EnumMergeType.IntervalCherrypickSubtractiveMerge;
                // Plain Merge and any value not listed both become ChangesetMerge.
                default:
                    return EnumMergeType.ChangesetMerge;
            }
        }
    }
}
