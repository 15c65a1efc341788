/*
 * Sorts merge types into families used to choose merge behavior. Every subtractive type also
 * counts as cherry-pick, and IntervalCherrypickSubtractiveMerge is cherry-pick, subtractive and
 * interval at once.
 */
using Codice.Client.BaseCommands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeTypeClassifier
    {
        /// <summary>
        /// Covers branch, changeset and interval cherry-picks, and both subtractive variants.
        /// </summary>
        internal static bool IsCherrypickMerge(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.BranchCherryPick ||
                mergeType == EnumMergeType.ChangesetCherryPick ||
                mergeType == EnumMergeType.ChangesetIntervalCherryPick ||
                mergeType == EnumMergeType.CherrypickSubtractiveMerge ||
                mergeType == EnumMergeType.IntervalCherrypickSubtractiveMerge;
        }

        internal static bool IsSubtractiveMerge(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.CherrypickSubtractiveMerge ||
                mergeType == EnumMergeType.IntervalCherrypickSubtractiveMerge;
        }

        /// <summary>
        /// Both interval types are included, so interval subtractive merges also count here.
        /// </summary>
        internal static bool IsIntervalMerge(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.ChangesetIntervalCherryPick ||
                mergeType == EnumMergeType.IntervalCherrypickSubtractiveMerge;
        }

        /// <summary>
        /// ApplyLocalChanges uses this to skip applying local changes for the three merge-to types.
        /// </summary>
        public static bool IsMergeTo(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.BranchMergeTo ||
                mergeType == EnumMergeType.LabelMergeTo ||
                mergeType == EnumMergeType.ChangesetMergeTo;
        }

        public static bool IsIncomingMerge(EnumMergeType mergeType)
        {
            return mergeType == EnumMergeType.IncomingMerge;
        }
    }
}
